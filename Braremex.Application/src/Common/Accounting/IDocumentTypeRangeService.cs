using System.Collections.Generic;
using System.Threading.Tasks;
using Braremex.Domain.Accounting;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of DocumentTypeRangeService: allows CRUD operations on document Type Range.
    /// </summary>
    public interface IDocumentTypeRangeService : IBusinessObjectServiceBase
    {
        List<DocumentTypeRange> LoadAllForDocumentType(string documentType);
        void Delete(DocumentTypeRange documentTypeRange);
        Task<DocumentTypeRange> Add(DocumentTypeRange documentTypeRange);
        Task<DocumentTypeRange> Update(DocumentTypeRange documentTypeRange);
    }
}
