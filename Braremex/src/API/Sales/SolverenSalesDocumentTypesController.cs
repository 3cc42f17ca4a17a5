using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using MELRETIX.DependencyResolver.WebApi;
using Braremex.Application.Common.Accounting;
using Braremex.Application.Common.Generics;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;

namespace Braremex.API.Sales
{
    /// <summary>
    /// API for the sales document types
    /// </summary>
    [RoutePrefix("Sales/DocumentTypes")]
    public class SolverenSalesDocumentTypesController : ApiController
    {
        /// <summary>
        /// The service is the controller's only dependency and is owned by it: it is set once here
        /// and disposed with the controller.
        /// </summary>
        private readonly ISalesDocumentTypeService _documentTypeService;

        /// <summary>
        /// parameterized constructor
        /// </summary>
        /// <param name="documentTypeService"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public SolverenSalesDocumentTypesController(ISalesDocumentTypeService documentTypeService)
        {
            // A null service is rejected at construction, so the actions never need a null check
            // of their own.
            _documentTypeService = documentTypeService ?? throw new ArgumentNullException(nameof(documentTypeService));
            // JSON mode is set before any action runs, so every endpoint below calls the service
            // in that mode. Web API builds a new controller for each request, so the mode is set
            // again on every request.
            _documentTypeService.ChangeApplicationMode(ApplicationModes.Json);
        }

        /// <summary>
        /// gets documents types which are in use for the given transaction type
        /// </summary>
        /// <param name="documentType"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("Check/{documentType=}")]
        public IsInUse CheckDocumentType(string documentType)
        {
            // The "{documentType=}" route gives the segment an empty default. A request with no
            // segment still matches, and the action gets an empty or null code rather than a 404.
            return _documentTypeService.CheckDocumentType(documentType);
        }

        /// <summary>
        /// checks if document has template
        /// </summary>
        /// <param name="documentType"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("HasTemplate/{documentType=}")]
        public bool HasTemplate(string documentType)
        {
            return _documentTypeService.HasTemplate(documentType);
        }

        /// <summary>
        /// checks if document type is committed
        /// </summary>
        /// <param name="documentType"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("IsCommitted/{documentType=}")]
        public bool IsCommitted(string documentType)
        {
            // This route and the two-segment one share the "IsCommitted" prefix. A request with
            // one segment matches here, and a request with two segments matches the overload that
            // takes a status.
            return _documentTypeService.IsCommitted(documentType);
        }

        /// <summary>
        /// checks if document type with status is committed
        /// </summary>
        /// <param name="documentType"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("IsCommitted/{documentType=}/{status=}")]
        public bool IsCommitted(string documentType, string status)
        {
            // Both segments are optional, so a request with only a document type could match
            // either route. Keep the single-segment route so overload selection stays clear.
            return _documentTypeService.IsCommitted(documentType, status);
        }

        /// <summary>
        /// returns the number sequence type for the given document type
        /// </summary>
        /// <param name="documentType"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("SequenceType/{documentType=}")]
        public DocumentNumberSequenceType SequenceType(string documentType)
        {
            return _documentTypeService.SequenceType(documentType);
        }

        /// <summary>
        /// returns the sign reversion for the given document type
        /// </summary>
        /// <param name="documentType"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("SignReversion/{documentType=}")]
        public SignReversalType SignReversion(string documentType)
        {
            return _documentTypeService.SignReversion(documentType);
        }

        /// <summary>
        /// Returns all sales document types
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("LoadAll")]
        public List<DistributionDocumentType> LoadAll()
        {
            // The GET and POST variants share the "LoadAll" route and are told apart only by verb.
            // POST carries LoadOptions in the body.
            return _documentTypeService.LoadAll();
        }

        /// <summary>
        /// Returns all sales document types, with load options
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("LoadAll")]
        public List<DistributionDocumentType> LoadAll(LoadOptions options)
        {
            return _documentTypeService.LoadAll(options);
        }

        /// <summary>
        /// Returns all sales document type headers
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("LoadHeaders")]
        public List<GenericHeader> LoadHeaders()
        {
            return _documentTypeService.LoadHeaders();
        }

        /// <summary>
        /// Returns all sales document type headers, with load options
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("LoadHeaders")]
        public List<GenericHeader> LoadHeaders(LoadOptions options)
        {
            // A POST with an empty body binds options as null, and that null goes to the service
            // unchanged.
            return _documentTypeService.LoadHeaders(options);
        }

        /// <summary>
        /// Loads a sales document type by code
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("LoadByCode/{code=}")]
        public DistributionDocumentType Load(string code)
        {
            return _documentTypeService.Load(code);
        }

        /// <summary>
        /// adds a sales document type
        /// </summary>
        /// <param name="documentType"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Add")]
        public async Task<DistributionDocumentType> Add(DistributionDocumentType documentType)
        {
            // The result of the asynchronous service call is awaited here and returned as the
            // saved type. Validate is a separate endpoint and is not called first.
            return await _documentTypeService.Add(documentType);
        }

        /// <summary>
        /// updates a sales document type
        /// </summary>
        /// <param name="documentType"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Update")]
        public async Task<DistributionDocumentType> Update(DistributionDocumentType documentType)
        {
            return await _documentTypeService.Update(documentType);
        }

        /// <summary>
        /// validates a sales document type
        /// </summary>
        /// <param name="documentType"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Validate")]
        public async Task<ValidationResult> Validate(DistributionDocumentType documentType)
        {
            return await _documentTypeService.Validate(documentType);
        }

        /// <summary>
        /// Searches sales document types based on the request
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Search")]
        public List<GenericHeader> Search(SearchRequest request)
        {
            return _documentTypeService.Search(request);
        }

        /// <summary>
        /// deletes a sales document type
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("Delete/{code=}")]
        public void Delete(string code)
        {
            // Delete is mapped to GET, so any GET request to this route removes the record. The
            // action returns void, which Web API sends as an empty 204 response.
            _documentTypeService.Delete(code);
        }

        #region Disposable Support

        /// <summary>
        /// called to dispose objects
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Services are released only on an explicit dispose and not from a finalizer. The
            // null-conditional call guards against a constructor that threw before the field was
            // set.
            if (disposing)
            {
                _documentTypeService?.Dispose();
            }
            // The base dispose runs after the service is released, so the controller's own
            // resources are freed last.
            base.Dispose(disposing);
        }

        #endregion
    }
}
