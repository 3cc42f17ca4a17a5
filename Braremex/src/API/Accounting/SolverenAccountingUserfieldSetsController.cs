/*
 * Exposes userfield sets over HTTP: loading by id, by code or as the accounting global set,
 * existence and in-use checks, membership checks and detail analysis fields, plus add, update,
 * validate and delete. Every action forwards its arguments to one injected IUserfieldSetService
 * and returns that service's result. Overloads that take an id or a code are separated by literal
 * route prefixes such as LoadById and LoadByCode. The constructor switches the service into Export
 * mode before any request is handled, and Dispose releases the service.
 */
using Braremex.Application.Common.Accounting;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;

namespace Braremex.API.Accounting
{
    [RoutePrefix("Accounting/UserfieldSets")]
    public class SolverenAccountingUserfieldSetsController : ApiController
    {
        #region fields

        private readonly IUserfieldSetService _userfieldSetService;

        #endregion

        public SolverenAccountingUserfieldSetsController(IUserfieldSetService userfieldSetService)
        {
            _userfieldSetService = userfieldSetService ?? throw new ArgumentNullException(nameof(userfieldSetService));
            // Runs before any action, so every call below reaches the service in Export mode.
            _userfieldSetService.ChangeApplicationMode(Domain.Common.ApplicationModes.Export);
        }

        #region Userfield set endpoints

        /// <summary>
        /// The literal prefixes LoadById and LoadByCode separate the two Load overloads, so a code
        /// made only of digits still reaches the code overload.
        /// </summary>
        [HttpGet, Route("LoadById/{id:int=}")]
        public UserfieldSet Load(int id)
        {
            return _userfieldSetService.Load(id);
        }

        [HttpGet, Route("LoadByCode/{code=}")]
        public UserfieldSet Load(string code)
        {
            return _userfieldSetService.Load(code);
        }

        /// <summary>
        /// Deletion is reached by GET with the numeric id in the path. The action returns void, so
        /// success yields an empty 204.
        /// </summary>
        [HttpGet, Route("Delete/{id:int=}")]
        public void Delete(int id)
        {
            _userfieldSetService.Delete(id);
        }

        /// <summary>
        /// Takes no arguments; the service decides which set counts as the accounting global set.
        /// </summary>
        [HttpGet, Route("AccountingGlobalSet")]
        public UserfieldSet LoadGlobalSet()
        {
            return _userfieldSetService.LoadGlobalSet();
        }

        /// <summary>
        /// IsAccountingGlobalSet and IsAnyGlobalSet call two different service checks for the same
        /// id. The first asks only about the accounting global set, and the second asks about any
        /// global set.
        /// </summary>
        [HttpGet, Route("IsAccountingGlobalSet/{id:int=}")]
        public bool IsAccountingGlobalSet(int id)
        {
            return _userfieldSetService.IsAccountingGlobalUserfieldSet(id);
        }

        [HttpGet, Route("IsAnyGlobalSet/{id:int=}")]
        public bool IsAnyGlobalSet(int id)
        {
            return _userfieldSetService.IsAnyGlobalUserfieldSet(id);
        }

        /// <summary>
        /// IdExists and CodeExists share the method name DoesUserfieldSetExist but use distinct URL
        /// prefixes.
        /// </summary>
        [HttpGet, Route("IdExists/{id:int=}")]
        public bool DoesUserfieldSetExist(int id)
        {
            return _userfieldSetService.DoesUserfieldSetExist(id);
        }

        [HttpGet, Route("CodeExists/{code=}")]
        public bool DoesUserfieldSetExist(string code)
        {
            return _userfieldSetService.DoesUserfieldSetExist(code);
        }

        /// <summary>
        /// Both in-use checks return an IsInUse object rather than a bool.
        /// </summary>
        [HttpGet, Route("IdIsInUse/{id:int=}")]
        public IsInUse IsUserfieldSetInUse(int id)
        {
            return _userfieldSetService.IsUserfieldSetInUse(id);
        }

        [HttpGet, Route("CodeIsInUse/{code=}")]
        public IsInUse IsUserfieldSetInUse(string code)
        {
            return _userfieldSetService.IsUserfieldSetInUse(code);
        }

        /// <summary>
        /// Takes a userfield id, not a set id, and returns a UserfieldSetMembership object from the
        /// service.
        /// </summary>
        [HttpGet, Route("IsUserfieldInSet/{userfieldId:int=}")]
        public UserfieldSetMembership IsUserfieldInSet(int userfieldId)
        {
            return _userfieldSetService.IsUserfieldInSet(userfieldId);
        }

        /// <summary>
        /// Returns the set entries the service links to the given nominal code.
        /// </summary>
        [HttpGet, Route("DetailAnalysisFieldsForNominal/{nominalCode=}")]
        public List<UserfieldSetEntry> DetailAnalysisFieldsForNominal(string nominalCode)
        {
            return _userfieldSetService.DetailAnalysisFieldsForNominal(nominalCode);
        }

        /// <summary>
        /// GET loads every set without options, and POST on the same URL accepts a LoadOptions
        /// body; the verb picks the overload.
        /// </summary>
        [HttpGet, Route("LoadAll")]
        public List<UserfieldSet> LoadAll()
        {
            return _userfieldSetService.LoadAll();
        }

        [HttpPost, Route("LoadAll")]
        public List<UserfieldSet> LoadAll(LoadOptions options)
        {
            return _userfieldSetService.LoadAll(options);
        }

        /// <summary>
        /// Add, Update and Validate await the service, so its exceptions reach the caller
        /// unchanged.
        /// </summary>
        [HttpPost, Route("Add")]
        public async Task<UserfieldSet> Add(UserfieldSet userfieldSet)
        {
            return await _userfieldSetService.Add(userfieldSet);
        }

        [HttpPost, Route("Update")]
        public async Task<UserfieldSet> Update(UserfieldSet userfieldSet)
        {
            return await _userfieldSetService.Update(userfieldSet);
        }

        [HttpPost, Route("Validate")]
        public async Task<ValidationResult> Validate(UserfieldSet userfieldSet)
        {
            return await _userfieldSetService.Validate(userfieldSet);
        }

        #endregion

        #region Destructors

        /// <summary>
        /// Releases the injected service when disposing is true, then always runs the base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _userfieldSetService?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
