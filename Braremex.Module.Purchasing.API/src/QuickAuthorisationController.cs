/*
 * Lets a user accept or reject a purchasing document with a single POST. Authorise first loads the
 * document through Validate with the self-approval check off. It then loads the module's
 * PurchasingSettings, switches the authorisation service into Authorise mode and dispatches on the
 * request type. Accepting takes its target status from settings, depending on whether the document
 * is a REQ or a PORD. Rejecting uses the REJECTED status and the caller's reason. Both paths build
 * an AuthorisationRequest whose comment records the session user id and whose workflow flag comes
 * from settings.
 */
using System;
using System.Web.Http;
using Braremex.Application.Common;
using Braremex.Application.Common.Accounting;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Requests;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.API
{
    [RoutePrefix("quickauth")]
    public class QuickAuthorisationController : ApiController
    {
        private readonly IModuleSettingService _moduleSettingService;
        private readonly IAuthorisationService _authorisationService;
        private readonly IPurchasingDocumentService _purchasingDocumentService;
        private readonly IPurchasingEventService _purchasingEventService;
        private readonly IAccountUserfieldValueService _accountUserfieldValueService;
        /// <summary>
        /// The session supplies the current user id for the self-approval check and for the
        /// comments stored with each decision.
        /// </summary>
        private readonly Session _session;

        private const string ModuleName = "purchasing";
        private const string SettingName = "PurchasingSettings";
        private const string RejectStatus = "REJECTED";

        public QuickAuthorisationController(IModuleSettingService moduleSettingService, IAuthorisationService authorisationService, IPurchasingDocumentService purchasingDocumentService, IPurchasingEventService purchasingEventService, IAccountUserfieldValueService accountUserfieldValueService, Session session)
        {
            _moduleSettingService = moduleSettingService ?? throw new ArgumentNullException(nameof(moduleSettingService));
            _authorisationService = authorisationService ?? throw new ArgumentNullException(nameof(authorisationService));
            _purchasingDocumentService = purchasingDocumentService ?? throw new ArgumentNullException(nameof(purchasingDocumentService));
            _purchasingEventService = purchasingEventService ?? throw new ArgumentNullException(nameof(purchasingEventService));
            _accountUserfieldValueService = accountUserfieldValueService ?? throw new ArgumentNullException(nameof(accountUserfieldValueService));
            _session = session ?? throw new ArgumentNullException(nameof(session));
        }

        [HttpGet]
        [Route("Validate/{id}")]
        public PurchasingDocument Validate( int id, bool checkSelfApproval = true)
        {
            PurchasingDocument document;
            
            // Any exception from the load is replaced by one FrameworkException whose message
            // covers both not found and not permitted. The original exception is discarded.
            try { document = _purchasingDocumentService.Load(id); }
            catch { throw new FrameworkException($"Document with id: {id} could not be loaded. Either it does not exist or you are not authorised to view it."); }

            // The self-approval check runs only when requested and when the setting value is
            // exactly No. A null setting or any other value, such as no, skips it. An admin user
            // who created the document still passes.
            if (checkSelfApproval && _accountUserfieldValueService.LoadSelfApprovalSetting()?.Value == "No")
            {
                var createdByUserId = _purchasingEventService.LoadUserForDocument(id);
                if (createdByUserId == _session.UserId && !_session.IsAdminUser)
                {
                    throw new FrameworkException("Rejecting a document you created is restricted by your administrator.");
                }
            }

            return document;
        }
        
        [HttpPost]
        [Route("Authorise")]
        public DocumentAuthorisationResult Authorise(QuickAuthRequest quickAuthRequest)
        {
            // Passing false skips the self-approval check here, so quick authorisation never
            // applies it. The GET Validate route applies it by default.
            PurchasingDocument document = Validate(quickAuthRequest.DocumentId, false);
            var purchaseSettings = _moduleSettingService.LoadSetting<PurchaseSettings>(new LoadModuleSettingRequest
            {
                ModuleName = ModuleName,
                SettingName = SettingName
            });
            // The mode is changed before either branch runs, so it is set even when the type is
            // invalid and the default branch throws.
            _authorisationService.ChangeApplicationMode(ApplicationModes.Authorise);
            switch (quickAuthRequest.Type)
            {
                case AuthorisationTypes.Accept:
                    return AcceptDocument(document, purchaseSettings);

                case AuthorisationTypes.Reject:
                    {
                        // For a rejection only the workflow flag is taken from settings, and the
                        // status is the fixed REJECTED constant.
                        return RejectDocument(document, purchaseSettings.Authorisation.UseMelretixWorkflow,
                            quickAuthRequest.Reason);
                    }

                default:
                    throw new FrameworkException("Authorisation type is invalid");
            }
        }

        private DocumentAuthorisationResult RejectDocument(PurchasingDocument document, bool useMelretixWorkflow, Braremex.Domain.Headers.KeyListKeyHeader reason)
        {
            var request = new AuthorisationRequest
            {
                WorkflowEnabled = useMelretixWorkflow,
                OrderProcessingStatus = RejectStatus,
                Reason = reason,
                Comment = "Quick Rejection: User = " + _session.UserId,
                Id = document.Id
            };
            return _authorisationService.RejectPurchasingDocument(request);
        }

        private DocumentAuthorisationResult AcceptDocument(PurchasingDocument document, PurchaseSettings settings)
        {
            string status;
            // The type must be exactly REQ or PORD. For example, a REQ document takes
            // settings.Authorisation.AcceptedStatus.Req as its new status, and any other type
            // throws before the service is called.
            switch (document.Type)
            {
                case "REQ":
                    status = settings.Authorisation.AcceptedStatus.Req;
                    break;
                case "PORD":
                    status = settings.Authorisation.AcceptedStatus.Pord;
                    break;
                default:
                    throw new FrameworkException("Document type is invalid");
            }

            var request = new AuthorisationRequest
            {
                WorkflowEnabled = settings.Authorisation.UseMelretixWorkflow,
                OrderProcessingStatus = status,
                Comment = "Quick Authorisation: User = " + _session.UserId,
                Id = document.Id
            };
            return _authorisationService.AcceptPurchasingDocument(request);
        }
    }
}
