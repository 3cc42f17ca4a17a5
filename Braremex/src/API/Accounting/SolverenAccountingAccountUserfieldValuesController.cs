/*
 * Exposes account userfield values over HTTP under the Accounting/Accounts/UserfieldValues prefix.
 * Each action forwards straight to one injected IAccountUserfieldValueService and returns its
 * result unchanged. The constructor refuses a null service and sets its application mode before
 * any action can run, so every call on a controller instance shares that mode. Dispose releases
 * the service together with the controller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using Braremex.Domain.Accounting;
using Braremex.Application.Common.Accounting;

namespace Braremex.API.Accounting
{
    [RoutePrefix("Accounting/Accounts/UserfieldValues")]
    public class SolverenAccountingAccountUserfieldValuesController : ApiController
    {
        #region Services

        private readonly IAccountUserfieldValueService _accountUserfieldValueService;

        #endregion

        #region Constructor and Destructor

        public SolverenAccountingAccountUserfieldValuesController(IAccountUserfieldValueService accountUserfieldValueService)
        {
            _accountUserfieldValueService = accountUserfieldValueService ?? throw new ArgumentNullException(nameof(accountUserfieldValueService));
            // The service is put into Export mode on construction, before any of the actions below
            // use it.
            _accountUserfieldValueService.ChangeApplicationMode(Domain.Common.ApplicationModes.Export);

        }

        #endregion

        #region Methods

        #region HttpGet

        /// <summary>
        /// The int constraint means a non-numeric segment does not match this route, which leaves
        /// two-segment paths to the string overload below.
        /// </summary>
        [HttpGet, Route("LoadAllForAccount/{accountId:int=}")]
        public List<AccountUserfieldValue> LoadAllForAccount(int accountId)
        {
            return _accountUserfieldValueService.LoadAllForAccount(accountId);
        }

        /// <summary>
        /// This overload shares its action name with the one above. The route template, with two
        /// string segments instead of one int, is what tells them apart.
        /// </summary>
        [HttpGet, Route("LoadAllForAccount/{ledgerCode=}/{accountCode=}")]
        public List<AccountUserfieldValue> LoadAllForAccount(string ledgerCode, string accountCode)
        {
            return _accountUserfieldValueService.LoadAllForAccount(ledgerCode, accountCode);
        }

        #endregion

        #region HttpPost

        /// <summary>
        /// This action returns void, so Web API answers with an empty body and the caller gets
        /// nothing back about the cleared value.
        /// </summary>
        [HttpPost, Route("Clear")]
        public void Clear(AccountUserfieldValue accountUserfieldValue)
        {
            _accountUserfieldValueService.Clear(accountUserfieldValue);
        }

        [HttpPost, Route("Update")]
        public async Task<AccountUserfieldValue> Update(AccountUserfieldValue accountUserfieldValue)
        {
            return await _accountUserfieldValueService.Update(accountUserfieldValue);
        }

        #endregion

        /// <summary>
        /// This is also a GET, although it sits outside the HttpGet region. It takes no parameters
        /// and returns a single value rather than a list.
        /// </summary>
        [HttpGet, Route("SelfApproval")]
        public AccountUserfieldValue LoadSelfApprovalSetting()
        {
            return _accountUserfieldValueService.LoadSelfApprovalSetting();
        }


        #endregion

        #region Overrides

        /// <summary>
        ///     Override implemented to provide ability to dispose of concrete instance of a service when this is disposed (if API is
        ///     self-hosted then IoC has no control over this type)
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _accountUserfieldValueService?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
