/*
 * Exposes accounts over HTTP: loading, lookups of single values, permission and validity checks,
 * header listings, search, and add, update and validate. Every action hands its arguments
 * unchanged to one injected IAccountService and returns that service's result. Most lookups
 * identify an account by a ledger code plus an account code taken from the path. The constructor
 * switches the service into Export mode before any request is handled, and Dispose releases the
 * service.
 */
using Braremex.Application.Common.Accounting;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;

namespace Braremex.API.Accounting
{
    [RoutePrefix("Accounting/Accounts")]
    public class SolverenAccountingAccountsController : ApiController
    {
        #region fields

        /// <summary>
        /// Assigned once in the constructor and never reassigned.
        /// </summary>
        private readonly IAccountService _accountService;

        #endregion

        public SolverenAccountingAccountsController(IAccountService accountService)
        {
            _accountService = accountService ?? throw new ArgumentNullException(nameof(accountService));
            // Runs before any action, so every call on this controller reaches the service in
            // Export mode.
            _accountService.ChangeApplicationMode(Domain.Common.ApplicationModes.Export);
        }

        #region method

        /// <summary>
        /// The GET form, with a ledger code in the path, and the POST form, with a LoadOptions
        /// body, share the LoadAll URL. The HTTP verb decides which overload runs.
        /// </summary>
        [HttpGet, Route("LoadAll/{ledgerCode=}")]
        public List<Account> LoadAll(string ledgerCode)
        {
            return _accountService.LoadAll(ledgerCode);
        }

        [HttpPost, Route("LoadAll")]
        public List<Account> LoadAll(LoadOptions options)
        {
            return _accountService.LoadAll(options);
        }

        /// <summary>
        /// LoadByCode and LoadById use different literal prefixes, so the two Load overloads never
        /// compete for the same URL.
        /// </summary>
        [HttpGet, Route("LoadByCode/{ledgerCode=}/{accountCode=}")]
        public Account Load(string ledgerCode, string accountCode)
        {
            return _accountService.Load(ledgerCode, accountCode);
        }

        [HttpGet, Route("LoadById/{id:int=}")]
        public Account Load(int id)
        {
            return _accountService.Load(id);
        }

        /// <summary>
        /// Deletion is exposed through GET with both codes in the path. The action returns void, so
        /// success is an empty 204 response, and failures appear only as exceptions from the
        /// service.
        /// </summary>
        [HttpGet, Route("Delete/{ledgerCode=}/{accountCode=}")]
        public void Delete(string ledgerCode, string accountCode)
        {
            _accountService.Delete(ledgerCode, accountCode);
        }

        /// <summary>
        /// This action and the helpers below it take the same ledgerCode/accountCode pair. Each
        /// returns one value from the service, so a client can read a single property without
        /// loading the whole Account.
        /// </summary>
        [HttpGet, Route("AccountId/{ledgerCode=}/{accountCode=}")]
        public int AccountId(string ledgerCode, string accountCode)
        {
            return _accountService.AccountId(ledgerCode, accountCode);
        }

        [HttpGet, Route("AccountTitle/{ledgerCode=}/{accountCode=}")]
        public string AccountTitle(string ledgerCode, string accountCode)
        {
            return _accountService.AccountTitle(ledgerCode, accountCode);
        }

        [HttpGet, Route("Address/{ledgerCode=}/{accountCode=}")]
        public AccountAddress AccountAddress(string ledgerCode, string accountCode)
        {
            return _accountService.AccountAddress(ledgerCode, accountCode);
        }

        /// <summary>
        /// Balance, CurrencyBalance and CurrencyRate each return a bare decimal as the response
        /// body.
        /// </summary>
        [HttpGet, Route("Balance/{ledgerCode=}/{accountCode=}")]
        public decimal AccountBalance(string ledgerCode, string accountCode)
        {
            return _accountService.AccountBalance(ledgerCode, accountCode);
        }

        [HttpGet, Route("CurrencyBalance/{ledgerCode=}/{accountCode=}")]
        public decimal AccountCurrencyBalance(string ledgerCode, string accountCode)
        {
            return _accountService.AccountCurrencyBalance(ledgerCode, accountCode);
        }

        [HttpGet, Route("CurrencyRate/{ledgerCode=}/{accountCode=}")]
        public decimal AccountCurrencyRate(string ledgerCode, string accountCode)
        {
            return _accountService.AccountCurrencyRate(ledgerCode, accountCode);
        }

        /// <summary>
        /// Each of these two permission checks needs only the ledger code and returns a plain bool.
        /// </summary>
        [HttpGet, Route("CanModifyAccountsInLedger/{ledgerCode=}")]
        public bool CanModifyAccountsInLedger(string ledgerCode)
        {
            return _accountService.CanModifyAccountsInLedger(ledgerCode);
        }

        [HttpGet, Route("CanCreateAccountsInLedger/{ledgerCode=}")]
        public bool CanCreateAccountsInLedger(string ledgerCode)
        {
            return _accountService.CanCreateAccountsInLedger(ledgerCode);
        }

        /// <summary>
        /// CheckAccount returns an IsInUse object. IsAccountInUse below answers with a bool for the
        /// same pair.
        /// </summary>
        [HttpGet, Route("CheckAccount/{ledgerCode=}/{accountCode=}")]
        public IsInUse CheckAccount(string ledgerCode, string accountCode)
        {
            return _accountService.CheckAccount(ledgerCode, accountCode);
        }

        [HttpGet, Route("IsAccountCodeValid/{ledgerCode=}/{accountCode=}")]
        public bool IsAccountCodeValid(string ledgerCode, string accountCode)
        {
            return _accountService.IsAccountCodeValid(ledgerCode, accountCode);
        }

        [HttpGet, Route("IsAccountInUse/{ledgerCode=}/{accountCode=}")]
        public bool IsAccountInUse(string ledgerCode, string accountCode)
        {
            return _accountService.IsAccountInUse(ledgerCode, accountCode);
        }

        /// <summary>
        /// Takes only an account code, with no ledger code, unlike the lookups around it.
        /// </summary>
        [HttpGet, Route("IsAccountUnique/{accountCode=}")]
        public bool IsAccountUnique(string accountCode)
        {
            return _accountService.IsAccountUnique(accountCode);
        }

        /// <summary>
        /// The PaymentInfo route calls the service method named PaymentInformation.
        /// </summary>
        [HttpGet, Route("PaymentInfo/{ledgerCode=}/{accountCode=}")]
        public AccountPaymentInformation PaymentInfo(string ledgerCode, string accountCode)
        {
            return _accountService.PaymentInformation(ledgerCode, accountCode);
        }

        /// <summary>
        /// The datetime constraint lets the route match only when the second segment parses as a
        /// DateTime. This action returns a full Account, while TaxAccountCode below returns a
        /// LedgerAccount for the same inputs.
        /// </summary>
        [HttpGet, Route("TaxAccount/{nominalCode=}/{documentDate:datetime=}")]
        public Account TaxAccount(string nominalCode, DateTime documentDate)
        {
            return _accountService.TaxAccount(nominalCode, documentDate);
        }

        [HttpGet, Route("TaxAccountCode/{nominalCode=}/{documentDate:datetime=}")]
        public LedgerAccount TaxAccountCode(string nominalCode, DateTime documentDate)
        {
            return _accountService.TaxAccountCode(nominalCode, documentDate);
        }

        /// <summary>
        /// Three path segments identify the ledger, the account and the userfield, and the value
        /// comes back as a string.
        /// </summary>
        [HttpGet, Route("UserfieldValue/{ledgerCode=}/{accountCode=}/{userfieldName=}")]
        public string UserfieldValue(string ledgerCode, string accountCode, string userfieldName)
        {
            return _accountService.UserfieldValue(ledgerCode, accountCode, userfieldName);
        }

        /// <summary>
        /// As with LoadAll, GET returns headers without options and POST accepts a LoadOptions body
        /// on the same URL.
        /// </summary>
        [HttpGet, Route("LoadHeaders")]
        public List<AccountHeader> LoadHeaders()
        {
            return _accountService.LoadHeaders();
        }

        [HttpPost, Route("LoadHeaders")]
        public List<AccountHeader> LoadHeaders(LoadOptions options)
        {
            return _accountService.LoadHeaders(options);
        }

        /// <summary>
        /// Add, Update and Validate await the service, so its exceptions propagate to the request.
        /// </summary>
        [HttpPost, Route("Add")]
        public async Task<Account> Add(Account account)
        {
            return await _accountService.Add(account);
        }

        [HttpPost, Route("Update")]
        public async Task<Account> Update(Account account)
        {
            return await _accountService.Update(account);
        }

        [HttpPost, Route("Validate")]
        public async Task<ValidationResult> Validate(Account account)
        {
            return await _accountService.Validate(account);
        }

        /// <summary>
        /// POST is used so the SearchRequest can travel in the request body.
        /// </summary>
        [HttpPost, Route("Search")]
        public List<AccountHeader> Search(SearchRequest request)
        {
            return _accountService.Search(request);
        }

        #endregion

        #region Destructors

        /// <summary>
        /// Releases the injected service when disposing is true, then always calls the base
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _accountService?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
