/*
 * Exposes the payment terms of an account over HTTP. Every action forwards its arguments to one
 * injected IAccountPaymentTermService and returns that service's result unchanged. The constructor
 * puts the service into Export mode before any action can run. The service is released when the
 * controller is disposed.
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
    [RoutePrefix("Accounting/Accounts/PaymentTerms")]
    public class SolverenAccountingAccountPaymentTermsController : ApiController
    {
        #region fields

        /// <summary>
        /// Assigned once in the constructor and non-null from then on; Dispose releases it.
        /// </summary>
        private readonly IAccountPaymentTermService _accountPaymentTermService;

        #endregion

        public SolverenAccountingAccountPaymentTermsController(IAccountPaymentTermService accountPaymentTermService)
        {
            // A missing dependency fails at construction, so the actions can call the service
            // without checking for null. The mode change on the next line relies on this
            // assignment having succeeded.
            _accountPaymentTermService = accountPaymentTermService ?? throw new ArgumentNullException(nameof(accountPaymentTermService));
            _accountPaymentTermService.ChangeApplicationMode(Domain.Common.ApplicationModes.Export);
        }

        #region method
        
        /// <summary>
        /// The int constraint means only a numeric segment matches this template. The
        /// ledger/account overload below uses two segments, so the two LoadAllForAccount actions do
        /// not collide.
        /// </summary>
        [HttpGet, Route("LoadAllForAccount/{accountId:int=}")]
        public List<AccountPaymentTerm> LoadAllForAccount(int accountId)
        {
            return _accountPaymentTermService.LoadAllForAccount(accountId);
        }

        [HttpGet, Route("LoadAllForAccount/{ledgerCode=}/{accountCode=}")]
        public List<AccountPaymentTerm> LoadAllForAccount(string ledgerCode, string accountCode)
        {
            return _accountPaymentTermService.LoadAllForAccount(ledgerCode, accountCode);
        }

        /// <summary>
        /// Delete returns void, so Web API sends an empty 204 response. A failure reaches the
        /// client only as an exception thrown by the service.
        /// </summary>
        [HttpPost, Route("Delete")]
        public void Delete(AccountPaymentTerm accountPaymentTerm)
        {
            _accountPaymentTermService.Delete(accountPaymentTerm);
        }

        [HttpPost, Route("Add")]
        public async Task<AccountPaymentTerm> Add(AccountPaymentTerm accountPaymentTerm)
        {
            return await _accountPaymentTermService.Add(accountPaymentTerm);
        }

        [HttpPost, Route("Update")]
        public async Task<AccountPaymentTerm> Update(AccountPaymentTerm accountPaymentTerm)
        {
            return await _accountPaymentTermService.Update(accountPaymentTerm);
        }

        /// <summary>
        /// The service's ValidationResult becomes the response body as it is returned.
        /// </summary>
        [HttpPost, Route("Validate")]
        public async Task<ValidationResult> Validate(AccountPaymentTerm accountPaymentTerm)
        {
            return await _accountPaymentTermService.Validate(accountPaymentTerm);
        }

        #endregion

        #region Destructors

        /// <summary>
        /// disposing is true on an explicit Dispose, and only then is the service released. Base
        /// cleanup runs in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _accountPaymentTermService?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
