using System.Collections.Generic;
using System.Threading.Tasks;
using Braremex.Domain;
using Braremex.Domain.Accounting;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of RecurringDocumentService: loads recurring document templates from the data context
    /// and validates them through the business object.
    /// </summary>
    public interface IRecurringDocumentService : IBusinessObjectServiceBase
    {
        List<RecurringDocument> LoadAll();
        List<RecurringDocument> LoadAll(LoadOptions options);
        RecurringDocument Load(string name);
        Task<ValidationResult> Validate(RecurringDocument recurringDocument);
    }
}
