/*
 * Gives read access to account turnover over HTTP. Both actions forward to one injected
 * IAccountTurnoverService, which the constructor switches into Export mode and Dispose releases.
 * An account can be addressed either by numeric id or by ledger code plus account code.
 */
using Braremex.Application.Common.Accounting;
using System;
using System.Collections.Generic;
using System.Web.Http;
using Braremex.Domain.Accounting;

namespace Braremex.API.Accounting
{
    [RoutePrefix("Accounting/Accounts/Turnover")]
    public class SolverenAccountingAccountTurnoverController : ApiController
    {
        #region fields

        private readonly IAccountTurnoverService _accountTurnoverService;

        #endregion

        public SolverenAccountingAccountTurnoverController(IAccountTurnoverService accountTurnoverService)
        {
            // If this throws, the mode change on the next line never runs against a null service.
            _accountTurnoverService = accountTurnoverService ?? throw new ArgumentNullException(nameof(accountTurnoverService));
            _accountTurnoverService.ChangeApplicationMode(Domain.Common.ApplicationModes.Export);
        }

        #region method

        /// <summary>
        /// A single numeric segment selects this action, and two segments select the ledger/account
        /// overload below.
        /// </summary>
        [HttpGet, Route("LoadAllForAccount/{accountId:int=}")]
        public List<AccountTurnover> LoadAllForAccount(int accountId)
        {
            return _accountTurnoverService.LoadAllForAccount(accountId);
        }

        [HttpGet, Route("LoadAllForAccount/{ledgerCode=}/{accountCode=}")]
        public List<AccountTurnover> LoadAllForAccount(string ledgerCode, string accountCode)
        {
            return _accountTurnoverService.LoadAllForAccount(ledgerCode, accountCode);
        }

        #endregion

        #region Destructors

        /// <summary>
        /// The injected service is released together with the controller when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _accountTurnoverService?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
