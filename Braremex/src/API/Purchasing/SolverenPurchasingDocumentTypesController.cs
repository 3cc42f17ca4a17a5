/*
 * Manages purchasing document types under Purchasing/DocumentTypes. It answers questions about one
 * type's settings and whether it is in use, loads full records or headers, searches, and adds,
 * updates, validates and deletes types. The constructor fails if the service is missing and then
 * puts the service into purchase-system mode. Each action passes its route values or body straight
 * to the service and returns its answer. Add, Update and Validate await the service's tasks, while
 * the other actions run synchronously.
 */
namespace Braremex.API.Purchasing
{
    using Application.Common.Accounting;
    using Application.Common.Generics;
    using Domain.Accounting;
    using Domain.Common;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Web.Http;
    using Domain.Headers;
    using Domain;
    using Domain.Requests;

    /// <summary>
    /// Provides methods for manipulating SolverenPurchasingDocumentTypes
    /// </summary>
    [RoutePrefix("Purchasing/DocumentTypes")]
    public class SolverenPurchasingDocumentTypesController : ApiController
    {
        #region [Service Declarations]

        private readonly IPurchasingDocumentTypeService _documentTypeService;

        #endregion [Service Declarations]

        #region [Constructors]

        public SolverenPurchasingDocumentTypesController(IPurchasingDocumentTypeService documentTypeService)
        {
            _documentTypeService = documentTypeService ?? throw new ArgumentNullException(nameof(documentTypeService));
            _documentTypeService.ChangeApplicationMode(Domain.Common.ApplicationModes.PurchaseSystem);
        }

        #endregion [Constructors]

        #region [Public API Methods]
       

        /// <summary>
        /// Most of the single-type routes here give documentType an empty default, so the segment
        /// can be left off the URL; the value is passed on with no check in this controller.
        /// </summary>
        [HttpGet]
        [Route("Check/{documentType=}")]
        public IsInUse CheckDocumentType(string documentType)
        {
            return _documentTypeService.CheckDocumentType(documentType);
        }

        [HttpGet]
        [Route("HasTemplate/{documentType=}")]
        public bool HasTemplate(string documentType)
        {
            return _documentTypeService.HasTemplate(documentType);
        }

        [HttpGet]
        [Route("IsCommitted/{documentType=}")]
        public bool IsCommitted(string documentType)
        {
            return _documentTypeService.IsCommitted(documentType);
        }

        /// <summary>
        /// This IsCommitted overload takes an extra status segment. The two routes differ in how
        /// many segments they have, so a request with a second segment reaches this overload, which
        /// passes the status along with the type.
        /// </summary>
        [HttpGet]
        [Route("IsCommitted/{documentType=}/{status=}")]
        public bool IsCommitted(string documentType, string status)
        {
            return _documentTypeService.IsCommitted(documentType, status);
        }

        [HttpGet]
        [Route("SequenceType/{documentType=}")]
        public DocumentNumberSequenceType SequenceType(string documentType)
        {
            return _documentTypeService.SequenceType(documentType);
        }

        [HttpGet]
        [Route("SignReversion/{documentType=}")]
        public SignReversalType SignReversion(string documentType)
        {
            return _documentTypeService.SignReversion(documentType);
        }


        [HttpGet]
        [Route("LoadAll")]
        public List<DistributionDocumentType> LoadAll()
        {
            return _documentTypeService.LoadAll();
        }

        /// <summary>
        /// This action uses the same route as the GET LoadAll; a POST selects this overload and
        /// binds LoadOptions from the body. LoadHeaders below follows the same GET and POST
        /// pattern.
        /// </summary>
        [HttpPost]
        [Route("LoadAll")]
        public List<DistributionDocumentType> LoadAll(LoadOptions options)
        {
            return _documentTypeService.LoadAll(options);
        }

        [HttpGet]
        [Route("LoadHeaders")]
        public List<GenericHeader> LoadHeaders()
        {
            return _documentTypeService.LoadHeaders();
        }

        [HttpPost]
        [Route("LoadHeaders")]
        public List<GenericHeader> LoadHeaders(LoadOptions options)
        {
            return _documentTypeService.LoadHeaders(options);
        }

        [HttpGet]
        [Route("LoadByCode/{code=}")]
        public DistributionDocumentType Load(string code)
        {
            return _documentTypeService.Load(code);
        }

        /// <summary>
        /// Awaits the service's task and returns the DistributionDocumentType it produces; an
        /// exception from the task reaches the caller through Web API. Update and Validate below
        /// work the same way.
        /// </summary>
        [HttpPost]
        [Route("Add")]
        public async Task<DistributionDocumentType> Add(DistributionDocumentType documentType)
        {
            return await _documentTypeService.Add(documentType);
        }

        [HttpPost]
        [Route("Update")]
        public async Task<DistributionDocumentType> Update(DistributionDocumentType documentType)
        {
            return await _documentTypeService.Update(documentType);
        }

        [HttpPost]
        [Route("Validate")]
        public async Task<ValidationResult> Validate(DistributionDocumentType documentType)
        {
            return await _documentTypeService.Validate(documentType);
        }

        [HttpPost]
        [Route("Search")]
        public List<GenericHeader> Search(SearchRequest request)
        {
            return _documentTypeService.Search(request);
        }

        /// <summary>
        /// Deletion runs on a GET request and returns nothing; the code comes from the route and
        /// has an empty default, like the other code segments here.
        /// </summary>
        [HttpGet]
        [Route("Delete/{code=}")]
        public void Delete(string code)
        {
            _documentTypeService.Delete(code);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _documentTypeService?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion [Public API Methods]
    }
}
