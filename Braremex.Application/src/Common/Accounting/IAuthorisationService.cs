using Braremex.Domain;
using Braremex.Domain.Requests;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of AuthorisationService: service that approves, rejects and cancels accounting and
    /// purchasing documents and their detail lines for the session user.
    /// </summary>
    public interface IAuthorisationService : IBusinessObjectServiceBase
    {
        DocumentAuthorisationResult RejectPurchasingDocument(AuthorisationRequest request);
        DocumentAuthorisationResult AcceptPurchasingDocument(AuthorisationRequest request);
        DocumentAuthorisationResult AcceptPurchasingDetail(AuthorisationRequest request);
        DocumentAuthorisationResult RejectPurchasingDetail(AuthorisationRequest request);
        DocumentAuthorisationResult CancelPurchasingDetail(AuthorisationRequest request);
        DocumentAuthorisationResult CancelPurchasingDocument(AuthorisationRequest request);
        DocumentAuthorisationResult AcceptAccountingDocument(AuthorisationRequest request);
        DocumentAuthorisationResult RejectAccountingDocument(AuthorisationRequest request);
        void ResetProgressedDetailLines(AuthorisationRequest request);
    }
}
