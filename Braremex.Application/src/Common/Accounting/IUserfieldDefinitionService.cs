using System.Collections.Generic;
using System.Threading.Tasks;
using Braremex.Domain;
using Braremex.Domain.Accounting;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of UserfieldDefinitionService: service for userfield definitions: reads go through the
    /// data context, writes and validation go through the business object.
    /// </summary>
    public interface IUserfieldDefinitionService : IBusinessObjectServiceBase
    {
        UserfieldDefinition Load(string code);
        UserfieldDefinition Load(int id);
        List<UserfieldDefinition> LoadAllForLedger(string ledgerCode);
        void Delete(int id);
        int UserfieldId(string title);
        List<UserfieldDefinition> LoadAll();
        List<UserfieldDefinition> LoadAll(LoadOptions options);
        Task<UserfieldDefinition> Add(UserfieldDefinition userfieldDefinition);
        Task<UserfieldDefinition> Update(UserfieldDefinition userfieldDefinition);
        Task<ValidationResult> Validate(UserfieldDefinition userfieldDefinition);
    }
}
