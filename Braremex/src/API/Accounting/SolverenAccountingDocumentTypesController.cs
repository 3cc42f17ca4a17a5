/*
 * Exposes accounting document types under Accounting/DocumentTypes. GET endpoints answer per-type
 * questions: whether a type is in use, its currency rate, template, commitment, number sequence
 * and sign reversal. Other actions load, search, add, update, validate and delete types. Each
 * action is a one-line pass-through to IAccountingDocumentTypeService, which is set to API mode in
 * the constructor and disposed with the controller. Several names are overloaded and told apart by
 * HTTP verb or by the number of route segments.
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
    [RoutePrefix("Accounting/DocumentTypes")]
    public class SolverenAccountingDocumentTypesController : ApiController
    {
        private readonly IAccountingDocumentTypeService _documentTypeService;

        public SolverenAccountingDocumentTypesController(IAccountingDocumentTypeService documentTypeService)
        {
            // A null service throws here; ChangeApplicationMode then runs once per controller
            // instance, before any action.
            _documentTypeService = documentTypeService ?? throw new ArgumentNullException(nameof(documentTypeService));
            _documentTypeService.ChangeApplicationMode(ApplicationModes.API);
        }

        [HttpGet]
        [Route("Check/{documentType=}")]
        public IsInUse CheckDocumentType(string documentType)
        {
            return _documentTypeService.CheckDocumentType(documentType);
        }

        [HttpGet]
        [Route("CurrencyRate/{documentType=}")]
        public decimal DocumentTypeCurrencyRate(string documentType)
        {
            return _documentTypeService.DocumentTypeCurrencyRate(documentType);
        }

        [HttpGet]
        [Route("HasTemplate/{documentType=}")]
        public bool HasTemplate(string documentType)
        {
            return _documentTypeService.HasTemplate(documentType);
        }

        /// <summary>
        /// This route and the next share the IsCommitted prefix and are told apart by segment
        /// count, so a request that carries a status segment goes to the two-argument overload.
        /// </summary>
        [HttpGet]
        [Route("IsCommitted/{documentType=}")]
        public bool IsCommitted(string documentType)
        {
            return _documentTypeService.IsCommitted(documentType);
        }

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

        /// <summary>
        /// GET and POST share the LoadAll route and differ only by verb; the POST form reads
        /// LoadOptions from the request body and passes them to the service.
        /// </summary>
        [HttpGet]
        [Route("LoadAll")]
        public List<AccountingDocumentType> LoadAll()
        {
            return _documentTypeService.LoadAll();
        }

        [HttpPost]
        [Route("LoadAll")]
        public List<AccountingDocumentType> LoadAll(LoadOptions options)
        {
            return _documentTypeService.LoadAll(options);
        }

        /// <summary>
        /// LoadHeaders mirrors LoadAll but returns GenericHeader summaries instead of full
        /// AccountingDocumentType objects.
        /// </summary>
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
        public AccountingDocumentType Load(string code)
        {
            return _documentTypeService.Load(code);
        }

        [HttpPost]
        [Route("Add")]
        public async Task<AccountingDocumentType> Add(AccountingDocumentType documentType)
        {
            return await _documentTypeService.Add(documentType);
        }

        [HttpPost]
        [Route("Update")]
        public async Task<AccountingDocumentType> Update(AccountingDocumentType documentType)
        {
            return await _documentTypeService.Update(documentType);
        }

        [HttpPost]
        [Route("Validate")]
        public async Task<ValidationResult> Validate(AccountingDocumentType documentType)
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
        /// Deletion is a GET keyed by the code in the URL. With a void return, the caller learns of
        /// a failure only through an exception from the service.
        /// </summary>
        [HttpGet]
        [Route("Delete/{code=}")]
        public void Delete(string code)
        {
            _documentTypeService.Delete(code);
        }

        /// <summary>
        /// Disposing is true when called from the public Dispose, and only then is the service
        /// released; base.Dispose runs afterwards in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _documentTypeService?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
