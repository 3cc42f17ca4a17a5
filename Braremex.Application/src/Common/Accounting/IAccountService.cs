/*
 * Extends IBusinessObjectServiceBase with account reads, code lookups, balance and rate queries,
 * usage and permission checks, and asynchronous writes. Most members identify an account either by
 * its numeric id or by its ledger code and account code. Several lookups also take a database id
 * that targets a given database. Add, Update and Validate return tasks, while deletes, lookups and
 * checks are synchronous.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of AccountService: account service over the MELRETIX business object: reads go through
    /// the data context with row-level role restrictions, while writes, validation and code lookups are
    /// delegated to the business object.
    /// </summary>
    public interface IAccountService : IBusinessObjectServiceBase
    {
        /// <summary>
        /// Loads the accounts of a single ledger; the LoadOptions overload takes its selection from
        /// the options instead.
        /// </summary>
        List<Domain.Accounting.Account> LoadAll(string ledgerCode);
        List<Domain.Accounting.Account> LoadAll(LoadOptions options);
        Domain.Accounting.Account Load(int accountId);
        Domain.Accounting.Account Load(string ledgerCode, string accountCode);
        void Delete(string ledgerCode, string accountCode);
        /// <summary>
        /// Maps a ledger and account code pair to the numeric id that the id-based members, such as
        /// Load(int) and CheckAccount(int), expect.
        /// </summary>
        int AccountId(string ledgerCode, string accountCode);
        /// <summary>
        /// Same lookup, resolved against the database given by databaseId.
        /// </summary>
        int AccountId(string ledgerCode, string accountCode, int databaseId);
        string AccountTitle(string ledgerCode, string accountCode);
        AccountAddress AccountAddress(string ledgerCode, string accountCode);
        decimal AccountBalance(string ledgerCode, string accountCode);
        decimal AccountCurrencyBalance(string ledgerCode, string accountCode);
        decimal AccountCurrencyRate(string ledgerCode, string accountCode);
        /// <summary>
        /// Both permission checks take only a ledger code, so each answers for the whole ledger
        /// rather than for a single account.
        /// </summary>
        bool CanModifyAccountsInLedger(string ledgerCode);
        bool CanCreateAccountsInLedger(string ledgerCode);
        /// <summary>
        /// Returns an IsInUse value, unlike the bool from IsAccountInUse. The four overloads
        /// combine an id or code key with an optional database id.
        /// </summary>
        IsInUse CheckAccount(int accountId);
        IsInUse CheckAccount(int accountId, int databaseId);
        IsInUse CheckAccount(string ledgerCode, string accountCode);
        IsInUse CheckAccount(string ledgerCode, string accountCode, int databaseId);
        bool IsAccountCodeValid(string ledgerCode, string accountCode);
        bool IsAccountInUse(string ledgerCode, string accountCode);
        /// <summary>
        /// Takes an account code only, with no ledger code.
        /// </summary>
        bool IsAccountUnique(string accountCode);
        AccountPaymentInformation PaymentInformation(string ledgerCode, string accountCode);
        /// <summary>
        /// The tax account depends on the document date as well as the nominal code. TaxAccountCode
        /// returns just the LedgerAccount key instead of the full account.
        /// </summary>
        Domain.Accounting.Account TaxAccount(string nominalCode, DateTime documentDate);
        LedgerAccount TaxAccountCode(string nominalCode, DateTime documentDate);
        /// <summary>
        /// Reads one user field value, chosen by its name, for the account given by ledger and
        /// account code.
        /// </summary>
        string UserfieldValue(string ledgerCode, string accountCode, string userFieldName);
        List<AccountHeader> LoadHeaders();
        List<AccountHeader> LoadHeaders(LoadOptions options);
        Task<Domain.Accounting.Account> Add(Domain.Accounting.Account account);
        Task<Domain.Accounting.Account> Update(Domain.Accounting.Account account);
        Task<ValidationResult> Validate(Domain.Accounting.Account account);
        /// <summary>
        /// Takes a SearchRequest and returns lightweight AccountHeader rows, the same row type that
        /// LoadHeaders returns, rather than full accounts.
        /// </summary>
        List<AccountHeader> Search(SearchRequest request);
    }
}
