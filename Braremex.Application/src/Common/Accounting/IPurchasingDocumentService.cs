/*
 * Builds the purchasing document contract on IBaseDocumentService. Like the accounting document
 * contract, it loads by id or by type and number, loads detail lines and analysis values, posts
 * through PostDocumentRequest and validates with optional DocumentPostingOptions. It adds
 * progression and authorisation support. Detail lines ready for progression are listed or counted
 * from DetailProgressionOptions. AuthSearch finds documents, and DetailsForAuthorisation lists one
 * document's lines. Purchase events and links between detail lines can also be recorded.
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
    /// Contract of PurchasingDocumentService.
    /// </summary>
    public interface IPurchasingDocumentService : IBaseDocumentService
    {
        PurchasingDocument Load(int documentId);
        PurchasingDocument Load(string documentType, int documentNumber);
        List<PurchasingDetailLine> LoadDetailLines(int documentId);
        List<PurchasingDetailLine> LoadDetailLines(string documentType, int documentNumber);
        List<PurchasingDetailLine> LoadDetailLines(LoadOptions options);
        List<PurchasingDetailAnalysisValue> LoadDetailAnalysisValues(int detailId);
        void Delete(string documentType, int documentNumber);
        List<PurchasingDocument> LoadAll();
        List<PurchasingDocument> LoadAll(LoadOptions options);
        List<DocumentHeader> Search(LoadOptions options);
        Task<PurchasingDocument> Add(PostDocumentRequest<PurchasingDocument> request);
        Task<PurchasingDocument> Update(PostDocumentRequest<PurchasingDocument> request);
        Task<ValidationResult> Validate(PurchasingDocument document);
        Task<ValidationResult> Validate(PurchasingDocument document, DocumentPostingOptions postingOptions);
        List<string> CreatableDocumentTypes();
        List<PurchasingDetailLine> DetailList(DetailListOptions options);
        List<ProgressionDetail> DetailsForProgression(DetailProgressionOptions options);
        /// <summary>
        /// Returns only the count for the same options, so a caller can learn the size before
        /// loading DetailsForProgression.
        /// </summary>
        int DetailsForProgressionCount(DetailProgressionOptions options);
        void AddPurchaseEvent(PurchaseEvent purchaseEvent);
        List<DocumentHeader> AuthSearch(LoadOptions options);
        List<PurchasingDetailLine> DetailsForAuthorisation(int documentId);
        /// <summary>
        /// Unlike the accounting version, this member takes a supressErrors flag.
        /// </summary>
        void RepollDocumentUpdates(string documentType, int documentNumber, bool supressErrors);
        void AddDetailLink(PurchasingDetailLink detailLink);
        /// <summary>
        /// Takes a list, so several links can be added in one call instead of repeated
        /// AddDetailLink calls.
        /// </summary>
        void AddDetailLinks(List<PurchasingDetailLink> detailLinks);
    }
}
