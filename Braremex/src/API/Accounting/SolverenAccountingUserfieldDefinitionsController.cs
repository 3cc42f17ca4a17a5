/*
 * Exposes userfield definitions under the Accounting/UserfieldDefinitions prefix, covering lookup,
 * listing, changes and validation. Each action hands its argument to one injected
 * IUserfieldDefinitionService and returns the service's answer unchanged, awaiting the
 * asynchronous calls. The constructor rejects a null service and sets its mode first, and Dispose
 * releases the service with the controller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using Braremex.Domain.Accounting;
using Braremex.Application.Common.Accounting;
using Braremex.Domain;

namespace Braremex.API.Accounting
{
    [RoutePrefix("Accounting/UserfieldDefinitions")]
    public class SolverenAccountingUserfieldDefinitionsController : ApiController
    {
        #region Services

        private readonly IUserfieldDefinitionService _userfieldDefinitionService;

        #endregion

        #region Constructor and Destructor

        public SolverenAccountingUserfieldDefinitionsController(IUserfieldDefinitionService userfieldDefinitionService)
        {
            _userfieldDefinitionService = userfieldDefinitionService ?? throw new ArgumentNullException(nameof(userfieldDefinitionService));
            // Each controller instance switches its service into Export mode before any action
            // runs, so every request through this route prefix uses that mode.
            _userfieldDefinitionService.ChangeApplicationMode(Domain.Common.ApplicationModes.Export);
        }

        #endregion

        #region Methods

        #region HttpGet

        /// <summary>
        /// The two Load overloads share a name. The distinct LoadById and LoadByCode templates are
        /// what route a request to one or the other, and the int constraint keeps non-numeric ids
        /// off this one.
        /// </summary>
        [HttpGet, Route("LoadById/{id:int=}")]
        public UserfieldDefinition Load(int id)
        {
            return _userfieldDefinitionService.Load(id);
        }

        [HttpGet, Route("LoadByCode/{code=}")]
        public UserfieldDefinition Load(string code)
        {
            return _userfieldDefinitionService.Load(code);
        }

        [HttpGet, Route("LoadAllForLedger/{ledgerCode=}")]
        public List<UserfieldDefinition> LoadAllForLedger(string ledgerCode)
        {
            return _userfieldDefinitionService.LoadAllForLedger(ledgerCode);
        }

        [HttpGet, Route("Delete/{id:int=}")]
        public void Delete(int id)
        {
            _userfieldDefinitionService.Delete(id);
        }

        /// <summary>
        /// This goes the other way from LoadById: given a title, it returns the int id the service
        /// reports for it.
        /// </summary>
        [HttpGet, Route("Id/{title=}")]
        public int UserfieldId(string title)
        {
            return _userfieldDefinitionService.UserfieldId(title);
        }

        /// <summary>
        /// GET and POST share the LoadAll route. The HTTP verb picks between this parameterless
        /// version and the one below, which reads LoadOptions from the request body.
        /// </summary>
        [HttpGet, Route("LoadAll")]
        public List<UserfieldDefinition> LoadAll()
        {
            return _userfieldDefinitionService.LoadAll();
        }

        #endregion

        #region HttpPost

        [HttpPost, Route("LoadAll")]
        public List<UserfieldDefinition> LoadAll(LoadOptions options)
        {
            return _userfieldDefinitionService.LoadAll(options);
        }

        [HttpPost, Route("Add")]
        public async Task<UserfieldDefinition> Add(UserfieldDefinition userfieldDefinition)
        {
            return await _userfieldDefinitionService.Add(userfieldDefinition);
        }

        [HttpPost, Route("Update")]
        public async Task<UserfieldDefinition> Update(UserfieldDefinition userfieldDefinition)
        {
            return await _userfieldDefinitionService.Update(userfieldDefinition);
        }

        /// <summary>
        /// This returns the service's ValidationResult rather than a definition, so a caller can
        /// check a definition without going through Add or Update.
        /// </summary>
        [HttpPost, Route("Validate")]
        public async Task<ValidationResult> Validate(UserfieldDefinition userfieldDefinition)
        {
            return await _userfieldDefinitionService.Validate(userfieldDefinition);
        }

        #endregion

        #endregion

        #region Overrides

        /// <summary>
        ///     Override implemented to provide ability to dispose of concrete instance of a service when this is disposed (if API is
        ///     self-hosted then IoC has no control over this type)
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // As in the other controllers, the service is released only on a managed dispose,
            // before base.Dispose runs.
            if (disposing)
            {
                _userfieldDefinitionService?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
