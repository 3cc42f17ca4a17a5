/*
 * Serves sales documents over HTTP under Sales/Documents, with every action forwarding to one
 * sales document service that is put into sales mode in the constructor. Documents and their
 * detail lines can be loaded by id, by type and number, or with load options. Documents can be
 * added, updated, validated and deleted, and helper actions report creatable types, initial
 * status, the next number and posting rights to nominal accounts. Period actions move an existing
 * document into the current period or into a named year and period. The service is disposed with
 * the controller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using Braremex.Application.Common.Accounting;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Requests;
using Braremex.Domain.Common;

namespace Braremex.API.Sales
{
    [RoutePrefix("Sales/Documents")]
    public class SolverenSalesDocumentsController : ApiController
    {
        private readonly ISalesDocumentService _salesDocumentService;

        public SolverenSalesDocumentsController(ISalesDocumentService salesDocumentService)
        {
            _salesDocumentService = salesDocumentService ?? throw new ArgumentNullException(nameof(salesDocumentService));
            _salesDocumentService.ChangeApplicationMode(ApplicationModes.Sales);
        }

        #region Load Methods

        /// <summary>
        /// The one-segment route, constrained to int, reaches this overload; two segments reach the
        /// type-and-number overload below, so Load/5 lands here and Load/X/5 there.
        /// </summary>
        [HttpGet]
        [Route("Load/{documentId:int=}")]
        public SalesDocument Load(int documentId)
        {
            return _salesDocumentService.Load(documentId);
        }

        [HttpGet]
        [Route("Load/{documentType=}/{documentNumber:int=}")]
        public SalesDocument Load(string documentType, int documentNumber)
        {
            return _salesDocumentService.Load(documentType, documentNumber);
        }
        #endregion

        #region Detail Lines
        [HttpGet]
        [Route("LoadDetailLines/{documentId:int=}")]
        public List<SalesDetailLine> LoadDetailLines(int documentId)
        {
            return _salesDocumentService.LoadDetailLines(documentId);
        }

        [HttpGet]
        [Route("LoadDetailLines/{documentType=}/{documentNumber:int=}")]
        public List<SalesDetailLine> LoadDetailLines(string documentType, int documentNumber)
        {
            return _salesDocumentService.LoadDetailLines(documentType, documentNumber);
        }

        /// <summary>
        /// With no path segments, this route is told apart from the GET ones by its verb and takes
        /// its filters from the body.
        /// </summary>
        [HttpPost]
        [Route("LoadDetailLines")]
        public List<SalesDetailLine> LoadDetailLines(LoadOptions options)
        {
            return _salesDocumentService.LoadDetailLines(options);
        }
        #endregion Detail Lines

        #region Deleting

        /// <summary>
        /// Runs the delete on a GET request, naming the document by type and number; documentNumber
        /// has no int constraint in this route, unlike the load routes.
        /// </summary>
        [HttpGet]
        [Route("Delete/{documentType=}/{documentNumber=}")]
        public void Delete(string documentType, int documentNumber)
        {
            _salesDocumentService.Delete(documentType, documentNumber);
        }

        #endregion

        #region Generic Implementation

        [HttpGet]
        [Route("LoadAll")]
        public List<SalesDocument> LoadAll()
        {
            return _salesDocumentService.LoadAll();
        }

        /// <summary>
        /// GET LoadAll returns every document, while the POST form on the same path narrows the set
        /// with the options in the body.
        /// </summary>
        [HttpPost]
        [Route("LoadAll")]
        public List<SalesDocument> LoadAll(LoadOptions options)
        {
            return _salesDocumentService.LoadAll(options);
        }

        /// <summary>
        /// Add and Update take a PostDocumentRequest wrapper, hand it to the service whole and
        /// return the document that the service's task yields.
        /// </summary>
        [HttpPost]
        [Route("Add")]
        public async Task<SalesDocument> Add(PostDocumentRequest<SalesDocument> request)
        {
            return await _salesDocumentService.Add(request);
        }

        [HttpPost]
        [Route("Update")]
        public async Task<SalesDocument> Update(PostDocumentRequest<SalesDocument> request)
        {
            return await _salesDocumentService.Update(request);
        }

        /// <summary>
        /// Validate is overloaded: this route takes a bare document, while ValidateWithOptions
        /// takes the same wrapper as Add and splits it into document and options before calling the
        /// service.
        /// </summary>
        [HttpPost]
        [Route("Validate")]
        public async Task<ValidationResult> Validate(SalesDocument document)
        {
            return await _salesDocumentService.Validate(document);
        }

        /// <summary>
        /// Performs validation for a sales document
        /// </summary>
        [HttpPost]
        [Route("ValidateWithOptions")]
        public async Task<ValidationResult> Validate(PostDocumentRequest<SalesDocument> validationRequest)
        {
            return await _salesDocumentService.Validate(validationRequest.Document, validationRequest.Options);
        }

        #endregion Generic Implementation

        #region Document Management

        [HttpGet]
        [Route("CanCreateDocument/{documentType=}")]
        public bool CanCreateDocument(string documentType)
        {
            return _salesDocumentService.CanCreateDocument(documentType);
        }

        [HttpGet]
        [Route("CreatableDocumentTypes")]
        public List<string> CreatableDocumentTypes()
        {
            return _salesDocumentService.CreatableDocumentTypes();
        }

        [HttpGet]
        [Route("InitialStatusForType/{documentType=}")]
        public string InitialStatusForType(string documentType)
        {
            return _salesDocumentService.InitialStatusForType(documentType);
        }

        [HttpPost]
        [Route("DetailList")]
        public List<SalesDetailLine> DetailList(DetailListOptions options)
        {
            return _salesDocumentService.DetailList(options);
        }

        /// <summary>
        /// The two posting checks take request objects from the body and return the service's yes
        /// or no unchanged.
        /// </summary>
        [HttpPost]
        [Route("UserCanPostToNominal")]
        public bool UserCanPostToNominal(CanPostToNominalRequest request)
        {
            return _salesDocumentService.UserCanPostToNominal(request);
        }

        [HttpPost]
        [Route("UserCanPostToNominalAccount")]
        public bool UserCanPostToNominalAccount(CanPostToNominalAccountRequest request)
        {
            return _salesDocumentService.UserCanPostToNominalAccount(request);
        }
        #endregion Document Management

        #region Period Control

        [HttpGet]
        [Route("NextDocumentNumber/{documentType=}")]
        public int NextDocumentNumber(string documentType)
        {
            return _salesDocumentService.NextDocumentNumber(documentType);
        }

        /// <summary>
        /// Both move actions run on GET and return nothing; the document is named by type and
        /// number, and the target is either the current period or the one given by year and period
        /// codes.
        /// </summary>
        [HttpGet]
        [Route("MoveDocumentIntoCurrentPeriod/{documentType=}/{documentNumber:int=}")]
        public void MoveDocumentIntoCurrentPeriod(string documentType, int documentNumber)
        {
            _salesDocumentService.MoveDocumentIntoCurrentPeriod(documentType, documentNumber);
        }

        [HttpGet]
        [Route("MoveDocumentIntoPeriod/{documentType=}/{documentNumber:int=}/{yearCode=}/{periodCode=}")]
        public void MoveDocumentIntoPeriod(string documentType, int documentNumber, string yearCode, string periodCode)
        {
            _salesDocumentService.MoveDocumentIntoPeriod(documentType, documentNumber, yearCode, periodCode);
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // Disposing the controller also disposes the injected service.
            if(disposing) _salesDocumentService?.Dispose();
            base.Dispose(disposing);
        }
    }
}
