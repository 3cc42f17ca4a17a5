/*
 * Groups the members that the document type contracts share, each keyed by a document type code: a
 * usage check, template and committed queries, number sequencing, sign reversal and delete.
 */
using Braremex.Domain.Common;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of BaseDocumentTypeService: service for Document Types
    /// </summary>
    public interface IBaseDocumentTypeService : IBusinessObjectServiceBase
    {
        IsInUse CheckDocumentType(string documentType);
        bool HasTemplate(string documentType);
        bool IsCommitted(string documentType);
        bool IsCommitted(string documentType, string status);
        DocumentNumberSequenceType SequenceType(string documentType);
        SignReversalType SignReversion(string documentType);
        void Delete(string code);
    }
}
