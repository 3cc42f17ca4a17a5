using System.Collections.Generic;
using Braremex.Domain;
using Braremex.Domain.Accounting;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of DocumentStatusService: allows CRUD operations on any number of Document Statuses.
    /// </summary>
    public interface IDocumentStatusService : IBusinessObjectServiceBase
    {
        List<DocumentStatus> LoadAll();
        List<DocumentStatus> LoadAll(LoadOptions options);
        DocumentStatus Load(string code);
    }
}
