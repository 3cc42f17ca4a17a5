/*
 * Sales document contract: documents and their detail lines load by internal id, by document type
 * plus number, or by load options. Adds and updates take a posting request and are awaited.
 * Validation runs with or without posting options. Detail links are added singly or as a list.
 * Outstanding quantity and value can be asked for per detail line or per reference number.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Requests;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of SalesDocumentService: sales counterpart of BaseDocumentService: reads go through the
    /// data context with company and user-group filtering, while writes and validation go through the
    /// business object.
    /// </summary>
    public interface ISalesDocumentService : IBaseDocumentService
    {
        SalesDocument Load(int documentId);
        /// <summary>
        /// A document type together with its number picks out one document, the same pair Delete
        /// and LoadDetailLines accept, while the int overload takes the internal document id
        /// instead.
        /// </summary>
        SalesDocument Load(string documentType, int documentNumber);
        List<SalesDetailLine> LoadDetailLines(int documentId);
        List<SalesDetailLine> LoadDetailLines(string documentType, int documentNumber);
        List<SalesDetailLine> LoadDetailLines(LoadOptions options);
        void Delete(string documentType, int documentNumber);
        List<SalesDocument> LoadAll();
        List<SalesDocument> LoadAll(LoadOptions options);
        Task<SalesDocument> Add(PostDocumentRequest<SalesDocument> request);
        Task<SalesDocument> Update(PostDocumentRequest<SalesDocument> request);
        Task<ValidationResult> Validate(SalesDocument document);
        Task<ValidationResult> Validate(SalesDocument document, DocumentPostingOptions postingOptions);
        List<string> CreatableDocumentTypes();
        List<SalesDetailLine> DetailList(DetailListOptions options);
        void AddDetailLink(SalesDetailLink detailLink);
        void AddDetailLinks(List<SalesDetailLink> detailLinks);
        /// <summary>
        /// Quantity and value come in matching lookups, one by a detail line's id and one by a
        /// reference number, and each returns a decimal.
        /// </summary>
        decimal OutstandingQuantityByDetailId(int detailId);
        decimal OutstandingQuantityByReference(int referenceNumber);
        decimal OutstandingValueByDetailId(int detailId);
        decimal OutstandingValueByReference(int referenceNumber);
    }
}
