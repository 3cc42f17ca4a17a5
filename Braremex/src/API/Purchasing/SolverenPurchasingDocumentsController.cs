/*
 * Serves purchasing documents under Purchasing/Documents. It loads documents, detail lines and
 * analysis values, lists and searches documents, and adds, updates and validates them. It also
 * answers permission and numbering queries, moves documents between periods, records purchase
 * events and lists what is waiting for authorisation. The constructor rejects a missing service
 * and switches it into purchase-system mode before any action runs. Every action passes its input
 * to that one service and returns the result, and the async actions await its tasks. The
 * controller keeps no state other than the service reference.
 */
namespace Braremex.API.Purchasing
{
    using Application.Common.Accounting;
    using Application.Common.Generics;
    using Domain.Accounting;
    using Domain.Headers;
    using Domain;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Web.Http;
    using Domain.Requests;

    /// <summary>
    /// Provides methods for manipulating purchasing documents
    /// </summary>
    [RoutePrefix("Purchasing/Documents")]
    public class SolverenPurchasingDocumentsController : ApiController
    {
        #region [Service Declarations]

        private readonly IPurchasingDocumentService _purchasingDocumentService;

        #endregion [Service Declarations]

        #region [Constructors]

        public SolverenPurchasingDocumentsController(IPurchasingDocumentService purchasingDocumentService)
        {
            _purchasingDocumentService = purchasingDocumentService ?? throw new ArgumentNullException(nameof(purchasingDocumentService));
            _purchasingDocumentService.ChangeApplicationMode(Domain.Common.ApplicationModes.PurchaseSystem);
        }

        #endregion [Constructors]

        #region [Public API Methods]       

        /// <summary>
        /// A document can be found by its internal id or by its type plus number. Because of the
        /// int constraint, a non-numeric id does not match this route. The same choice of id, or
        /// type and number, is offered again for detail lines.
        /// </summary>
        [HttpGet]
        [Route("Load/{documentId:int=}")]
        public PurchasingDocument Load(int documentId)
        {
            return _purchasingDocumentService.Load(documentId);
        }

        [HttpGet]
        [Route("Load/{documentType=}/{documentNumber:int=}")]
        public PurchasingDocument Load(string documentType, int documentNumber)
        {
            return _purchasingDocumentService.Load(documentType, documentNumber);
        }

        [HttpGet]
        [Route("LoadDetailLines/{documentId:int=}")]
        public List<PurchasingDetailLine> LoadDetailLines(int documentId)
        {
            return _purchasingDocumentService.LoadDetailLines(documentId);
        }

        [HttpGet]
        [Route("LoadDetailLines/{documentType=}/{documentNumber:int=}")]
        public List<PurchasingDetailLine> LoadDetailLines(string documentType, int documentNumber)
        {
            return _purchasingDocumentService.LoadDetailLines(documentType, documentNumber);
        }

        /// <summary>
        /// This is the POST form of LoadDetailLines; it takes LoadOptions from the body instead of
        /// an id or a type and number.
        /// </summary>
        [HttpPost]
        [Route("LoadDetailLines")]
        public List<PurchasingDetailLine> LoadDetailLines(LoadOptions options)
        {
            return _purchasingDocumentService.LoadDetailLines(options);
        }

        /// <summary>
        /// The route takes a detail id and passes it to LoadDetailAnalysisValues, so this reads the
        /// values for one detail line, not for a whole document.
        /// </summary>
        [HttpGet]
        [Route("LoadAnalysisValues/{detailId:int=}")]
        public List<PurchasingDetailAnalysisValue> LoadAnalysisValues(int detailId)
        {
            return _purchasingDocumentService.LoadDetailAnalysisValues(detailId);
        }

        /// <summary>
        /// A document is deleted by type and number on a GET request, and nothing is returned to
        /// the caller.
        /// </summary>
        [HttpGet]
        [Route("Delete/{documentType=}/{documentNumber=}")]
        public void Delete(string documentType, int documentNumber)
        {
            _purchasingDocumentService.Delete(documentType, documentNumber);
        }


        /// <summary>
        /// The GET form of LoadAll returns full PurchasingDocument objects, while the POST overload
        /// below, on the same route, returns only DocumentHeader rows.
        /// </summary>
        [HttpGet]
        [Route("LoadAll")]
        public List<PurchasingDocument> LoadAll()
        {
            return _purchasingDocumentService.LoadAll();
        }

        /// <summary>
        /// Even though the route is LoadAll, this calls Search, so the options filter the results
        /// and the reply holds headers rather than whole documents.
        /// </summary>
        [HttpPost]
        [Route("LoadAll")]
        public List<DocumentHeader> LoadAll(LoadOptions options)
        {
            return _purchasingDocumentService.Search(options);
        }

        /// <summary>
        /// Add and Update take a PostDocumentRequest that wraps the document, not a bare document,
        /// and they await the service's task before returning the PurchasingDocument it produces.
        /// </summary>
        [HttpPost]
        [Route("Add")]
        public async Task<PurchasingDocument> Add(PostDocumentRequest<PurchasingDocument> request)
        {
            return await _purchasingDocumentService.Add(request);
        }

        [HttpPost]
        [Route("Update")]
        public async Task<PurchasingDocument> Update(PostDocumentRequest<PurchasingDocument> request)
        {
            return await _purchasingDocumentService.Update(request);
        }

        [HttpPost]
        [Route("Validate")]
        public async Task<ValidationResult> Validate(PurchasingDocument document)
        {
            return await _purchasingDocumentService.Validate(document);
        }

        /// <summary>
        /// This action reads Document and Options from the wrapper and passes them on separately;
        /// if the body binds to null, the action throws here before the service is reached.
        /// </summary>
        [HttpPost]
        [Route("ValidateWithOptions")]
        public async Task<ValidationResult> Validate(PostDocumentRequest<PurchasingDocument> validationRequest)
        {
            return await _purchasingDocumentService.Validate(validationRequest.Document, validationRequest.Options);
        }

        [HttpGet]
        [Route("CreatableDocumentTypes")]
        public List<string> CreatableDocumentTypes()
        {
            return _purchasingDocumentService.CreatableDocumentTypes();
        }

        [HttpGet]
        [Route("CanCreateDocument/{documentType=}")]
        public bool CanCreateDocument(string documentType)
        {
            return _purchasingDocumentService.CanCreateDocument(documentType);
        }

        [HttpGet]
        [Route("InitialStatusForType/{documentType=}")]
        public string InitialStatusForType(string documentType)
        {
            return _purchasingDocumentService.InitialStatusForType(documentType);
        }

        [HttpPost]
        [Route("DetailList")]
        public List<PurchasingDetailLine> DetailList(DetailListOptions options)
        {
            return _purchasingDocumentService.DetailList(options);
        }

        [HttpPost]
        [Route("DetailsForProgression")]
        public List<ProgressionDetail> DetailsForProgression(DetailProgressionOptions options)
        {
            return _purchasingDocumentService.DetailsForProgression(options);
        }

        /// <summary>
        /// This takes the same DetailProgressionOptions as DetailsForProgression but returns only
        /// the service's count instead of the list of details.
        /// </summary>
        [HttpPost]
        [Route("DetailsForProgressionCount")]
        public int DetailsForProgressionCount(DetailProgressionOptions options)
        {
            return _purchasingDocumentService.DetailsForProgressionCount(options);
        }

        [HttpPost]
        [Route("UserCanPostToNominal")]
        public bool UserCanPostToNominal(CanPostToNominalRequest request)
        {
            return _purchasingDocumentService.UserCanPostToNominal(request);
        }

        [HttpPost]
        [Route("UserCanPostToNominalAccount")]
        public bool UserCanPostToNominalAccount(CanPostToNominalAccountRequest request)
        {
            return _purchasingDocumentService.UserCanPostToNominalAccount(request);
        }

        /// <summary>
        /// This only reads the service's answer for the given type; the controller does no
        /// numbering of its own.
        /// </summary>
        [HttpGet]
        [Route("NextDocumentNumber/{documentType=}")]
        public int NextDocumentNumber(string documentType)
        {
            return _purchasingDocumentService.NextDocumentNumber(documentType);
        }

        /// <summary>
        /// Both period moves run on GET and return nothing; this one moves the document into the
        /// current period, and the next one moves it into a period you name.
        /// </summary>
        [HttpGet]
        [Route("MoveDocumentIntoCurrentPeriod/{documentType=}/{documentNumber:int=}")]
        public void MoveDocumentIntoCurrentPeriod(string documentType, int documentNumber)
        {
            _purchasingDocumentService.MoveDocumentIntoCurrentPeriod(documentType, documentNumber);
        }
        /// <summary>
        /// The year and period codes come from the route and are passed to the service along with
        /// the type and number, in the same order.
        /// </summary>
        [HttpGet]
        [Route("MoveDocumentIntoPeriod/{documentType=}/{documentNumber:int=}/{yearCode=}/{periodCode=}")]
        public void MoveDocumentIntoPeriod(string documentType, int documentNumber, string yearCode, string periodCode)
        {
            _purchasingDocumentService.MoveDocumentIntoPeriod(documentType, documentNumber, yearCode, periodCode);
        }

        [HttpPost]
        [Route("AddPurchaseEvent")]
        public void AddPurchaseEvent(PurchaseEvent purchaseEvent)
        {
            _purchasingDocumentService.AddPurchaseEvent(purchaseEvent);
        }

        /// <summary>
        /// This uses the service's AuthSearch rather than Search, so the headers returned are the
        /// authorisation listing for the given options; DetailsForAuthorisation below loads the
        /// lines of one document by its id.
        /// </summary>
        [HttpPost]
        [Route("DocumentsForAuthorisation")]
        public List<DocumentHeader> DocumentsForAuthorisation(LoadOptions options)
        {
            return _purchasingDocumentService.AuthSearch(options);
        }

        [HttpGet]
        [Route("DetailsForAuthorisation/{documentId:int=}")]
        public List<PurchasingDetailLine> DetailsForAuthorisation(int documentId)
        {
            return _purchasingDocumentService.DetailsForAuthorisation(documentId);
        }

        /// <summary>
        /// The route and action say "events", while the service method is RepollDocumentUpdates;
        /// the third argument is always false, so callers cannot set it.
        /// </summary>
        [HttpGet]
        [Route("RepollDocumentEvents/{documentType=}/{documentNumber:int=}")]
        public void RepollDocumentEvents(string documentType, int documentNumber)
        {
            _purchasingDocumentService.RepollDocumentUpdates(documentType, documentNumber, false);
        }
        
        /// <summary>
        /// The service is disposed only when disposing is true, which means an explicit Dispose
        /// call and not a finalizer; after that, ApiController releases its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _purchasingDocumentService?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion [Public API Methods]
    }
}
