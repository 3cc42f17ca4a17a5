/*
 * Builds the accounting document contract on IBaseDocumentService. A document is addressed either
 * by numeric id or by document type and document number. Detail lines and their analysis values
 * can be loaded apart from the document. Add and Update take a PostDocumentRequest wrapper, and
 * Validate can also take DocumentPostingOptions. Allocation comes in three forms with growing
 * input: a list of detail ids, an AllocationRequest or an AdvancedAllocationRequest.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of AccountingDocumentService.
    /// </summary>
    public interface IAccountingDocumentService : IBaseDocumentService
    {
        AccountingDocument Load(int documentId);
        AccountingDocument Load(string documentType, int documentNumber);
        List<AccountingDetailLine> LoadDetailLines(int documentId);
        List<AccountingDetailLine> LoadDetailLines(string documentType, int documentNumber);
        List<AccountingDetailLine> LoadDetailLines(LoadOptions options);
        List<AccountingDetailAnalysisValue> LoadDetailAnalysisValues(int detailId);
        void Delete(string documentType, int documentNumber);
        List<AccountingDocument> LoadAll();
        List<AccountingDocument> LoadAll(LoadOptions options);
        /// <summary>
        /// Search takes LoadOptions, not a SearchRequest, and returns DocumentHeader rows instead
        /// of full documents.
        /// </summary>
        List<DocumentHeader> Search(LoadOptions options);
        Task<AccountingDocument> Add(PostDocumentRequest<AccountingDocument> request);
        Task<AccountingDocument> Update(PostDocumentRequest<AccountingDocument> request);
        Task<ValidationResult> Validate(AccountingDocument document);
        Task<ValidationResult> Validate(AccountingDocument document, DocumentPostingOptions postingOptions);
        List<string> CreatableDocumentTypes();
        List<AccountingDetailLine> DetailList(DetailListOptions options);
        /// <summary>
        /// Each of the three allocation members reports its outcome only as a bool.
        /// </summary>
        bool SimpleAllocation(List<int> detailIds);
        bool Allocation(AllocationRequest request);
        bool AdvancedAllocation(AdvancedAllocationRequest request);
        void MoveDocumentOutOfHold(int documentId);
        void RepollDocumentUpdates(string documentType, int documentNumber);
    }
}
