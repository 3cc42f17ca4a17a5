/*
 * Exposes accounting documents under Accounting/Documents. It covers loading by id or by type and
 * number, detail lines and their analysis values, and create, update and validate through
 * PostDocumentRequest wrappers. It also covers permission checks, allocation, numbering, and
 * moving documents between periods or out of hold. Every action forwards to one
 * IAccountingDocumentService, put into API mode in the constructor and released in Dispose. Many
 * actions come in pairs that find a document either by integer id or by document type plus
 * document number, and the route templates keep these apart by segment count.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using Braremex.Application.Common.Accounting;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using System.Collections.Generic;

namespace Braremex.API.Accounting
{
    [RoutePrefix("Accounting/Documents")]
    public class SolverenAccountingDocumentsController : ApiController
    {
        private readonly IAccountingDocumentService _accountingDocumentService;

        public SolverenAccountingDocumentsController(IAccountingDocumentService accountingDocumentService)
        {
            // A null service throws ArgumentNullException before the mode switch, which must
            // follow the assignment because it is called through the field.
            _accountingDocumentService = accountingDocumentService ?? throw new ArgumentNullException(nameof(accountingDocumentService));
            _accountingDocumentService.ChangeApplicationMode(ApplicationModes.API);
        }

        /// <summary>
        /// The int constraint means a non-numeric id segment will not match this route; the
        /// two-segment template below serves type-and-number lookups.
        /// </summary>
        [HttpGet]
        [Route("Load/{documentId:int=}")]
        public AccountingDocument Load(int documentId)
        {
            return _accountingDocumentService.Load(documentId);
        }

        [HttpGet]
        [Route("Load/{documentType=}/{documentNumber:int=}")]
        public AccountingDocument Load(string documentType, int documentNumber)
        {
            return _accountingDocumentService.Load(documentType, documentNumber);
        }

        [HttpGet]
        [Route("LoadDetailLines/{documentId:int=}")]
        public List<AccountingDetailLine> LoadDetailLines(int documentId)
        {
            return _accountingDocumentService.LoadDetailLines(documentId);
        }

        [HttpGet]
        [Route("LoadDetailLines/{documentType=}/{documentNumber:int=}")]
        public List<AccountingDetailLine> LoadDetailLines(string documentType, int documentNumber)
        {
            return _accountingDocumentService.LoadDetailLines(documentType, documentNumber);
        }

        /// <summary>
        /// The POST form of LoadDetailLines takes LoadOptions from the body instead of a key from
        /// the URL.
        /// </summary>
        [HttpPost]
        [Route("LoadDetailLines")]
        public List<AccountingDetailLine> LoadDetailLines(LoadOptions options)
        {
            return _accountingDocumentService.LoadDetailLines(options);
        }

        [HttpGet]
        [Route("LoadAnalysisValues/{detailId:int=}")]
        public List<AccountingDetailAnalysisValue> LoadAnalysisValues(int detailId)
        {
            return _accountingDocumentService.LoadDetailAnalysisValues(detailId);
        }

        /// <summary>
        /// Deletion is a GET keyed by type and number. The action returns nothing, so a failure
        /// reaches the caller only as an exception from the service.
        /// </summary>
        [HttpGet]
        [Route("Delete/{documentType=}/{documentNumber=}")]
        public void Delete(string documentType, int documentNumber)
        {
            _accountingDocumentService.Delete(documentType, documentNumber);
        }

        /// <summary>
        /// The GET form returns full AccountingDocument objects from LoadAll. The POST form below
        /// calls Search with the posted LoadOptions and returns DocumentHeader summaries instead.
        /// </summary>
        [HttpGet]
        [Route("LoadAll")]
        public List<AccountingDocument> LoadAll()
        {
            return _accountingDocumentService.LoadAll();
        }

        [HttpPost]
        [Route("LoadAll")]
        public List<DocumentHeader> LoadAll(LoadOptions options)
        {
            return _accountingDocumentService.Search(options);
        }

        /// <summary>
        /// Add and Update take a PostDocumentRequest wrapper rather than a bare document, and
        /// return the document the service produces once its task completes.
        /// </summary>
        [HttpPost]
        [Route("Add")]
        public async Task<AccountingDocument> Add(PostDocumentRequest<AccountingDocument> request)
        {
            return await _accountingDocumentService.Add(request);
        }
        
        [HttpPost]
        [Route("Update")]
        public async Task<AccountingDocument> Update(PostDocumentRequest<AccountingDocument> request)
        {
            return await _accountingDocumentService.Update(request);
        }

        [HttpPost]
        [Route("Validate")]
        public async Task<ValidationResult> Validate(AccountingDocument document)
        {
            return await _accountingDocumentService.Validate(document);
        }
        
        /// <summary>
        /// The request body must be present, since Document and Options are read from it directly
        /// and passed to the two-argument Validate; the plain Validate route above takes the
        /// document alone.
        /// </summary>
        [HttpPost]
        [Route("ValidateWithOptions")]
        public async Task<ValidationResult> Validate(PostDocumentRequest<AccountingDocument> validationRequest)
        {
            return await _accountingDocumentService.Validate(validationRequest.Document, validationRequest.Options);
        }

        /// <summary>
        /// CanCreateDocument answers for one type, while CreatableDocumentTypes returns the
        /// service's list for all types at once.
        /// </summary>
        [HttpGet]
        [Route("CanCreateDocument/{documentType=}")]
        public bool CanCreateDocument(string documentType)
        {
            return _accountingDocumentService.CanCreateDocument(documentType);
        }

        [HttpGet]
        [Route("CreatableDocumentTypes")]
        public List<string> CreatableDocumentTypes()
        {
            return _accountingDocumentService.CreatableDocumentTypes();
        }

        [HttpGet]
        [Route("InitialStatusForType/{documentType=}")]
        public string InitialStatusForType(string documentType)
        {
            return _accountingDocumentService.InitialStatusForType(documentType);
        }

        [HttpPost]
        [Route("DetailList")]
        public List<AccountingDetailLine> DetailList(DetailListOptions options)
        {
            return _accountingDocumentService.DetailList(options);
        }

        [HttpPost]
        [Route("UserCanPostToNominal")]
        public bool UserCanPostToNominal(CanPostToNominalRequest request)
        {
            return _accountingDocumentService.UserCanPostToNominal(request);
        }

        [HttpPost]
        [Route("UserCanPostToNominalAccount")]
        public bool UserCanPostToNominalAccount(CanPostToNominalAccountRequest request)
        {
            return _accountingDocumentService.UserCanPostToNominalAccount(request);
        }

        /// <summary>
        /// SimpleAllocation takes only detail line ids, while Allocation and AdvancedAllocation
        /// take request objects; all three return the service's boolean.
        /// </summary>
        [HttpPost]
        [Route("SimpleAllocation")]
        public bool SimpleAllocation(List<int> detailIds)
        {
            return _accountingDocumentService.SimpleAllocation(detailIds);
        }

        [HttpPost]
        [Route("Allocation")]
        public bool Allocation(AllocationRequest request)
        {
            return _accountingDocumentService.Allocation(request);
        }

        [HttpPost]
        [Route("AdvancedAllocation")]
        public bool AdvancedAllocation(AdvancedAllocationRequest request)
        {
            return _accountingDocumentService.AdvancedAllocation(request);
        }

        [HttpGet]
        [Route("NextDocumentNumber/{documentType=}")]
        public int NextDocumentNumber(string documentType)
        {
            return _accountingDocumentService.NextDocumentNumber(documentType);
        }

        /// <summary>
        /// MoveDocumentIntoCurrentPeriod needs only type and number, while MoveDocumentIntoPeriod
        /// adds year and period codes as further URL segments.
        /// </summary>
        [HttpGet]
        [Route("MoveDocumentIntoCurrentPeriod/{documentType=}/{documentNumber:int=}")]
        public void MoveDocumentIntoCurrentPeriod(string documentType, int documentNumber)
        {
            _accountingDocumentService.MoveDocumentIntoCurrentPeriod(documentType, documentNumber);
        }        

        [HttpGet]
        [Route("MoveDocumentIntoPeriod/{documentType=}/{documentNumber:int=}/{yearCode=}/{periodCode=}")]
        public void MoveDocumentIntoPeriod(string documentType, int documentNumber, string yearCode, string periodCode)
        {
            _accountingDocumentService.MoveDocumentIntoPeriod(documentType, documentNumber, yearCode, periodCode);
        }     

        [HttpGet]
        [Route("MoveDocumentOutOfHold/{documentId:int=}")]
        public void MoveDocumentOutOfHold(int documentId)
        {
            _accountingDocumentService.MoveDocumentOutOfHold(documentId);
        }

        /// <summary>
        /// The route name says events, but the call goes to RepollDocumentUpdates on the service.
        /// </summary>
        [HttpGet]
        [Route("RepollDocumentEvents/{documentType=}/{documentNumber:int=}")]
        public void RepollDocumentEvents(string documentType, int documentNumber)
        {
            _accountingDocumentService.RepollDocumentUpdates(documentType, documentNumber);
        }
        
        /// <summary>
        /// The service is released only when disposing is true; base.Dispose runs in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _accountingDocumentService?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
