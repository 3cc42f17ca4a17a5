/*
 * Manages the entries of userfield sets over HTTP: listing a set's entries by name or id, deleting
 * one entry, and adding or updating an entry. Every action forwards to one injected
 * IUserfieldSetEntryService, which the constructor switches into Export mode and Dispose releases.
 */
using Braremex.Application.Common.Accounting;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using Braremex.Domain;
using Braremex.Domain.Accounting;

namespace Braremex.API.Accounting
{
    [RoutePrefix("Accounting/UserfieldSetEntries")]
    public class SolverenAccountingUserfieldSetEntriesController : ApiController
    {
        #region fields

        private readonly IUserfieldSetEntryService _userfieldSetEntryService;

        #endregion

        public SolverenAccountingUserfieldSetEntriesController(IUserfieldSetEntryService userfieldSetEntryService)
        {
            _userfieldSetEntryService = userfieldSetEntryService ?? throw new ArgumentNullException(nameof(userfieldSetEntryService));
            // Runs before any action, so all service calls in this controller happen in Export
            // mode.
            _userfieldSetEntryService.ChangeApplicationMode(Domain.Common.ApplicationModes.Export);
        }

        #region Userfield set entry endpoints

        /// <summary>
        /// This template and the int-constrained one below both take one segment under
        /// UserfieldsInSet. Under Web API route precedence a constrained parameter is tried before
        /// an unconstrained one, so "12" selects the id overload and "Sales" selects this one.
        /// </summary>
        [HttpGet, Route("UserfieldsInSet/{setName=}")]
        public List<UserfieldSetEntry> UserfieldsInSet(string setName)
        {
            return _userfieldSetEntryService.LoadAllForSet(setName);
        }

        [HttpGet, Route("UserfieldsInSet/{setId:int=}")]
        public List<UserfieldSetEntry> UserfieldsInSet(int setId)
        {
            return _userfieldSetEntryService.LoadAllForSet(setId);
        }

        /// <summary>
        /// An entry is identified by the pair of set id and userfield id, both numeric path
        /// segments. Delete is reached by GET and returns void, which gives an empty 204 on
        /// success.
        /// </summary>
        [HttpGet, Route("Delete/{setId:int=}/{userfieldId:int=}")]
        public void Delete(int setId, int userfieldId)
        {
            _userfieldSetEntryService.Delete(setId, userfieldId);
        }

        /// <summary>
        /// Add and Update await the service and return the entry it produces.
        /// </summary>
        [HttpPost, Route("Add")]
        public async Task<UserfieldSetEntry> Add(UserfieldSetEntry userfieldSetEntry)
        {
            return await _userfieldSetEntryService.Add(userfieldSetEntry);
        }

        [HttpPost, Route("Update")]
        public async Task<UserfieldSetEntry> Update(UserfieldSetEntry userfieldSetEntry)
        {
            return await _userfieldSetEntryService.Update(userfieldSetEntry);
        }

        #endregion

        #region Destructors

        /// <summary>
        /// The injected service is released with the controller when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _userfieldSetEntryService?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
