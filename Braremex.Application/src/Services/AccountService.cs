/*
 * Serves ledger accounts to callers. Reads start from the RestrictedAccounts query and are
 * narrowed by ledger, code, id or caller-supplied LoadOptions. They then either become full
 * accounts through ApplyJoins or are projected to AccountHeader rows, and single-account loads add
 * a role check after the row is found. Writes build or fetch a PSFCI_Account, copy the domain
 * values and user fields onto it, and hand it to BusinessObject.UpdateData, followed by
 * EnsureBusinessObjectSuccess. The address, payment, balance and rate helpers call Load first, so
 * they raise the same not-found and permission errors as Load; most remaining lookups only reject
 * blank arguments and forward to the business object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using MELRETIXNetObjects;

using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Headers;
using Braremex.Domain.Constants;
using Braremex.Domain.Common;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Requests;

using Braremex.Common;
using Braremex.Application.Common;
using Braremex.Application.Common.Accounting;
using Braremex.Application.Common.Generics;

using Braremex.Data.Common;

namespace Braremex.Application.Services
{
    /// <summary>
    /// Account service over the MELRETIX business object: reads go through the data context with
    /// row-level role restrictions, while writes, validation and code lookups are delegated to the
    /// business object.
    /// </summary>
    public class AccountService : DataItemSecurityBaseService<Domain.Accounting.Account, PSFCI_Account.FieldIndices, IPSFBO_Accounts>, IAccountService
    {
        public AccountService(IPSFSession melretixNetSession, IPSFBO_Accounts businessObject, IParameterService parameterService, IStandardDataContext dataContext) : base(melretixNetSession, businessObject, parameterService, dataContext) { }

        /// <summary>
        /// Calls Log.CreateFor on every access instead of holding a logger in a field.
        /// </summary>
        protected override Log Log
        {
            get { return Log.CreateFor<AccountService>(); }
        }

        /// <summary>
        /// A blank ledger code throws before any query is built. An unknown ledger is not an error
        /// and simply yields an empty list.
        /// </summary>
        public List<Domain.Accounting.Account> LoadAll(string ledgerCode)
        {
            if (string.IsNullOrWhiteSpace(ledgerCode))
                throw new EmptyArgumentException(nameof(ledgerCode));

            Log.Debug($"Loading all accounts in ledger '{ledgerCode}'...");

            // ViewOnly options are applied here, so this overload never takes caller filtering,
            // ordering or paging.
            var results = RestrictedAccounts()
                .Where(x => x.LedgerCode == ledgerCode)
                .ApplyLoadOptions(LoadOptions.ViewOnly());

            var accounts = ApplyJoins(results);

            Log.Debug($"{accounts.Count} accounts loaded.");

            return accounts;
        }

        public List<Domain.Accounting.Account> LoadAll(LoadOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            // Options are checked against the type the filter will actually run on. When indices
            // are loaded that is the IndexedDataItem wrapper, so filter expressions must use paths
            // such as DataItem.Code or IndexValue, as Search builds them.
            if (options.LoadIndices)
            {
                options.ValidateFor<IndexedDataItem<Domain.Accounting.Account>>();
            }
            else
            {
                options.ValidateFor<Domain.Accounting.Account>();
            }

            Log.Debug($"Loading all accounts with filter '{options.Filter}', order: '{options.Order}' and security: '{options.SecurityFilter}'");

            IQueryable<CoreAccount> results;

            // Only the non-indexed path passes SecurityFilter and the options directly here;
            // IndexedAccounts applies both itself after its join.
            if (!options.LoadIndices)
            {
                results = RestrictedAccounts(options.SecurityFilter);
                results = results.ApplyLoadOptions(options);
            }
            else
            {
                results = IndexedAccounts(options);
            }

            var accounts = ApplyJoins(results);

            Log.Debug($"{accounts.Count} accounts loaded.");

            return accounts;
        }

        /// <summary>
        /// No argument check is needed for an int id. An id with no visible row ends in the
        /// not-found FrameworkException below.
        /// </summary>
        public Domain.Accounting.Account Load(int accountId)
        {
            Log.Debug($"Loading account with ID '{accountId}'...");

            var results = RestrictedAccounts()
                .Where(x => x.Id == accountId)
                .ApplyLoadOptions(LoadOptions.ViewOnly());

            // SingleOrDefault throws if the query returns more than one account for the id, and
            // returns null when none is found.
            var account = ApplyJoins(results).SingleOrDefault();

            if (account == null)
            {
                var error = $"Unable to locate the account with ID '{accountId}'.";
                Log.Debug(error);
                throw new FrameworkException(error);
            }

            // Check view permission
            if (MelretixNetSession.IsSuperUser)
            {
                // Super users are refused only when RoleView equals AppConstants.NoAccessRole. For
                // example, a super user opening an account whose RoleView is any other role, or is
                // null, gets the account back.
                if (!string.IsNullOrWhiteSpace(account.RoleView) && account.RoleView == AppConstants.NoAccessRole)
                {
                    var error = $"You do not have permission to access the account with ID '{accountId}'.";
                    Log.Debug(error);
                    throw new FrameworkException(error);
                }

                return account;
            }

            // Check view permission
            var allowedRoles = DataContext.UserGroupRoles.AsQueryable().Where(r => r.UserGroup == MelretixNetSession.UserGroup);

            // Non-super users in the admin group, and accounts whose RoleView is null, skip the
            // role lookup. An empty RoleView is not null, so it is still compared against the
            // group's role names.
            if (!MelretixNetSession.UserIsInAdminGroup && account.RoleView != null)
            {
                // allowedRoles is a deferred query, so the database is only consulted here, inside
                // the branch that needs it. The account passes if any role of the session's user
                // group has a name equal to RoleView.
                if (!allowedRoles.Any(s => s.Name == account.RoleView))
                {
                    var error = $"You do not have permission to access the account with ID '{accountId}'.";
                    Log.Debug(error);
                    throw new FrameworkException(error);
                }
            }

            return account;
        }

        /// <summary>
        /// Follows the same lookup, not-found and two-tier permission steps as Load(int), keyed by
        /// ledger and account code instead of id.
        /// </summary>
        public Domain.Accounting.Account Load(string ledgerCode, string accountCode)
        {
            if (string.IsNullOrWhiteSpace(ledgerCode))
                throw new EmptyArgumentException(nameof(ledgerCode));

            if (string.IsNullOrWhiteSpace(accountCode))
                throw new EmptyArgumentException(nameof(accountCode));

            Log.Debug($"Loading account '{accountCode}' on ledger '{ledgerCode}'...");

            var results = RestrictedAccounts()
                .Where(x => x.LedgerCode == ledgerCode && x.Code == accountCode)
                .ApplyLoadOptions(LoadOptions.ViewOnly());

            // A ledger and code pair should match one row; SingleOrDefault throws if the query
            // returns more than one.
            var account = ApplyJoins(results).SingleOrDefault();

            if (account == null)
            {
                var error = $"Unable to locate the account '{accountCode}' on ledger '{ledgerCode}'.";
                Log.Debug(error);
                throw new FrameworkException(error);
            }

            // Check view permission
            if (MelretixNetSession.IsSuperUser)
            {
                if (!string.IsNullOrWhiteSpace(account.RoleView) && account.RoleView == AppConstants.NoAccessRole)
                {
                    var error = $"You do not have permission to access the account '{accountCode}' on ledger '{ledgerCode}'.";
                    Log.Debug(error);
                    throw new FrameworkException(error);
                }

                return account;
            }

            // Check view permission
            var allowedRoles = DataContext.UserGroupRoles.AsQueryable().Where(r => r.UserGroup == MelretixNetSession.UserGroup);

            // The same bypass applies as in Load(int): admin-group users and accounts with a null
            // RoleView are returned without checking roles.
            if (!MelretixNetSession.UserIsInAdminGroup && account.RoleView != null)
            {
                if (!allowedRoles.Any(s => s.Name == account.RoleView))
                {
                    var error = $"You do not have permission to access the account '{accountCode}' on ledger '{ledgerCode}'.";
                    Log.Debug(error);
                    throw new FrameworkException(error);
                }
            }
            return account;
        }

        /// <summary>
        /// Uses ViewOnly options, the same defaults the single-ledger LoadAll uses.
        /// </summary>
        public List<AccountHeader> LoadHeaders()
        {
            return LoadHeaders(LoadOptions.ViewOnly());
        }

        /// <summary>
        /// Takes the same validation and indexed or non-indexed split as LoadAll(LoadOptions), but
        /// skips ApplyJoins.
        /// </summary>
        public List<AccountHeader> LoadHeaders(LoadOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            if (options.LoadIndices)
            {
                options.ValidateFor<IndexedDataItem<Domain.Accounting.Account>>();
            }
            else
            {
                options.ValidateFor<Domain.Accounting.Account>();
            }

            Log.Debug($"Loading account headers with filter '{options.Filter}', order: '{options.Order}' and security: '{options.SecurityFilter}'");

            IQueryable<CoreAccount> results;

            if (!options.LoadIndices)
            {
                results = RestrictedAccounts(options.SecurityFilter);
                results = results.ApplyLoadOptions(options);
            }
            else
            {
                results = IndexedAccounts(options);
            }

            // The projection is part of the query before ToList, so headers carry only id, ledger,
            // code and title, with none of the joined comment, name, tax, bank or sub-contract
            // data.
            var accounts = results.Select(x => new AccountHeader
            {
                Id = x.Id,
                LedgerCode = x.LedgerCode,
                Code = x.Code,
                Title = x.Title
            }).ToList();

            Log.Debug($"{accounts.Count} account headers loaded.");

            return accounts;
        }

        /// <summary>
        /// The synchronous business object calls run inside Task.Run so the caller receives an
        /// awaitable task.
        /// </summary>
        public async Task<Domain.Accounting.Account> Add(Domain.Accounting.Account account)
        {
            if (account == null)
                throw new ArgumentNullException(nameof(account));

            return await Task.Run(() =>
            {
                Log.Debug("Adding new account");

                // A fresh PSFCI_Account means the business object treats the save as an insert.
                var netItem = new PSFCI_Account();

                PopulateNetDataItemProperties(netItem, account);

                // A null or empty UserFields collection is skipped. Otherwise each value becomes a
                // new row in the account's user-field association list before the single save.
                if (account.UserFields != null && account.UserFields.Any())
                {
                    var userFields = netItem.AssocList(DataTypes.AccountUserFieldValue);

                    foreach (var userFieldValue in account.UserFields)
                    {
                        var netRow = userFields.AddNew();
                        PopulateNetDataItemProperties(netRow, userFieldValue);
                    }
                }

                var result = BusinessObject.UpdateData(netItem);

                // The business object's result must be checked before converting, so that a failed
                // save surfaces through EnsureBusinessObjectSuccess instead of returning an
                // unsaved account.
                EnsureBusinessObjectSuccess(result);

                // The returned account is read back from netItem after UpdateData, so it reflects
                // the state netItem holds after the save, not the caller's input object.
                return ConvertFromNetDataItem<Domain.Accounting.Account>(netItem);
            });
        }

        public async Task<Domain.Accounting.Account> Update(Domain.Accounting.Account account)
        {
            if (account == null)
                throw new ArgumentNullException(nameof(account));

            return await Task.Run(() =>
            {
                Log.Debug("Updating existing account");

                // The existing item is fetched by ledger and code, not by id. Any state other than
                // Clean is reported as not found, the same as a null result.
                var netItem = BusinessObject.Account(account.LedgerCode, account.Code);

                if (netItem == null || netItem.State != DataStates.Clean)
                {
                    var error = $"The account '{account.Code}' could not be found on ledger '{account.LedgerCode}'.";
                    Log.Debug(error);
                    throw new FrameworkException(error);
                }

                PopulateNetDataItemProperties(netItem, account);

                if (account.UserFields != null && account.UserFields.Any())
                {
                    var userFields = netItem.AssocList(DataTypes.AccountUserFieldValue);

                    foreach (var userFieldValue in account.UserFields)
                    {
                        // Existing user-field rows are matched by user field id. Unlike Add, an
                        // update cannot create user-field rows: an id with no existing row throws
                        // and nothing is saved.
                        var netRow = userFields.FindItem((int)PSFCI_AccountUFValue.FieldIndices.eUFVUserFieldId, userFieldValue.UserFieldId);

                        if (netRow == null)
                        {
                            throw new FrameworkException($"The userfield with id:{userFieldValue.UserFieldId} is not valid for accounts in this ledger");
                        }

                        PopulateNetDataItemProperties(netRow, userFieldValue);
                    }
                }

                var result = BusinessObject.UpdateData(netItem);

                EnsureBusinessObjectSuccess(result);

                return ConvertFromNetDataItem<Domain.Accounting.Account>(netItem);
            });
        }

        /// <summary>
        /// Unlike Add and Update, this runs synchronously on the caller's thread.
        /// </summary>
        public void Delete(string ledgerCode, string accountCode)
        {
            if (string.IsNullOrWhiteSpace(ledgerCode))
                throw new EmptyArgumentException(nameof(ledgerCode));

            if (string.IsNullOrWhiteSpace(accountCode))
                throw new EmptyArgumentException(nameof(accountCode));

            Log.Debug("Deleting account");

            var netItem = BusinessObject.Account(ledgerCode, accountCode);

            // The same Clean-state rule as Update decides whether the account counts as found.
            if (netItem == null || netItem.State != DataStates.Clean)
            {
                var error = $"The account '{accountCode}' could not be found on ledger '{ledgerCode}'.";
                Log.Debug(error);
                throw new FrameworkException(error);
            }

            // MarkDeleted only flags the item. The deletion takes effect through the UpdateData
            // call that follows.
            netItem.MarkDeleted();

            var result = BusinessObject.UpdateData(netItem);

            EnsureBusinessObjectSuccess(result);
        }

        /// <summary>
        /// Builds a fresh PSFCI_Account from the account's values without its user fields, so
        /// ValidateData sees the data as a new item. Nothing is saved, and existence is not
        /// checked.
        /// </summary>
        public async Task<ValidationResult> Validate(Domain.Accounting.Account account)
        {
            if (account == null)
                throw new ArgumentNullException(nameof(account));

            return await Task.Run(() =>
            {
                var netItem = new PSFCI_Account();

                PopulateNetDataItemProperties(netItem, account);

                var result = BusinessObject.ValidateData(netItem);

                return CreateValidationResult(result);
            });
        }

        public List<AccountHeader> Search(SearchRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // When both a filter and a search term exist, the caller's filter is wrapped in
            // parentheses and joined with &&, so it stays one term. For example, Filter Active &&
            // Ledger == "SL" with term ab in CodeOnly, non-indexed mode becomes (Active && Ledger
            // == "SL") && Code.Contains("ab").
            if (!string.IsNullOrWhiteSpace(request.Filter) && !string.IsNullOrWhiteSpace(request.SearchTerm))
                request.Filter = "(" + request.Filter + ") && ";

            // With no search term the filter is left untouched. The search then degrades to
            // LoadHeaders with the caller's own options.
            if (!string.IsNullOrWhiteSpace(request.SearchTerm))
            {
                // Each double quote in the term is doubled before the term is placed inside the
                // quoted literals of the filter string. For example, a"b becomes a""b.
                var searchTerm = request.SearchTerm.Replace("\"", "\"\"");

                if (request.CodeOnly)
                {
                    // In indexed mode the filter runs on IndexedDataItem, so the account
                    // properties need the DataItem prefix.
                    request.Filter += (request.LoadIndices ? "DataItem.Code" : "Code") + ".Contains(\"" + searchTerm + "\")";
                }
                else
                {
                    if (request.LoadIndices)
                    {
                        // Indexed full-text search also matches index values, so an account is
                        // found when any of its index rows contains the term.
                        request.Filter += "(DataItem.Code.Contains(\"" + searchTerm + "\") || DataItem.Title.Contains(\"" + searchTerm + "\") || IndexValue.Contains(\"" + searchTerm + "\"))";
                    }
                    else
                    {
                        request.Filter += "(Code.Contains(\"" + searchTerm + "\") || Title.Contains(\"" + searchTerm + "\"))";
                    }
                }
            }

            // The request is passed on as the LoadOptions. Its Filter property has been changed in
            // place, so the caller sees the combined filter afterwards.
            return LoadHeaders(request);
        }

        public AccountAddress AccountAddress(string ledgerCode, string accountCode)
        {
            if (string.IsNullOrWhiteSpace(ledgerCode))
                throw new EmptyArgumentException(nameof(ledgerCode));

            if (string.IsNullOrWhiteSpace(accountCode))
                throw new EmptyArgumentException(nameof(accountCode));

            // Going through Load applies the not-found and view-permission checks before any
            // address field is read.
            var account = Load(ledgerCode, accountCode);

            var accountAddress = new AccountAddress
            {
                AddressName = account.AddressName,
                Address1    = account.Address1,
                Address2    = account.Address2,
                Address3    = account.Address3,
                PostTown    = account.PostTown,
                County      = account.County,
                Postcode1   = account.Postcode1,
                Postcode2   = account.Postcode2,
                Country     = account.Country
            };

            return accountAddress;
        }

        public decimal AccountBalance(string ledgerCode, string accountCode)
        {
            if (string.IsNullOrWhiteSpace(ledgerCode))
                throw new EmptyArgumentException(nameof(ledgerCode));

            if (string.IsNullOrWhiteSpace(accountCode))
                throw new EmptyArgumentException(nameof(accountCode));

            // just to check the account can be found
            Load(ledgerCode, accountCode);

            // Sums home-currency values of all detail lines for the account. The cast to decimal?
            // makes a sum over no lines come back as null, which becomes 0m. For example, an
            // account with no postings returns 0 rather than throwing.
            return DataContext.AccountingDetailLines
                .AsQueryable()
                .Where(d => d.LedgerCode == ledgerCode && d.AccountCode == accountCode)
                .Sum(d => (decimal?)d.ValueInHomeCurrency) ?? 0m;
        }

        public decimal AccountCurrencyBalance(string ledgerCode, string accountCode)
        {
            if (string.IsNullOrWhiteSpace(ledgerCode))
                throw new EmptyArgumentException(nameof(ledgerCode));

            if (string.IsNullOrWhiteSpace(accountCode))
                throw new EmptyArgumentException(nameof(accountCode));

            // just to check the account can be found
            Load(ledgerCode, accountCode);

            // Same as AccountBalance but sums values in the account's own currency. An account
            // with no lines also returns 0m here.
            return DataContext.AccountingDetailLines
                .AsQueryable()
                .Where(d => d.LedgerCode == ledgerCode && d.AccountCode == accountCode)
                .Sum(d => (decimal?)d.ValueInAccountCurrency) ?? 0m;
        }

        public decimal AccountCurrencyRate(string ledgerCode, string accountCode)
        {
            if (string.IsNullOrWhiteSpace(ledgerCode))
                throw new EmptyArgumentException(nameof(ledgerCode));

            if (string.IsNullOrWhiteSpace(accountCode))
                throw new EmptyArgumentException(nameof(accountCode));

            // The loaded account supplies the currency code, so the permission checks in Load also
            // guard the rate lookup.
            var account = Load(ledgerCode, accountCode);

            // Picks the rate with the latest StartDate that is not after local DateTime.Now. For
            // example, with rates starting at d1 and later d2, both before now, the d2 rate is
            // returned. With no rate started yet, the result is 0m.
            return DataContext.CurrencyRates.AsQueryable()
                .Where(r => r.CurrencyCode == account.CurrencyCode)
                .Where(r => r.StartDate <= DateTime.Now)
                .OrderByDescending(r => r.StartDate)
                .FirstOrDefault()?.Rate ?? 0m;
        }

        /// <summary>
        /// The overloads without a databaseId, here and for CheckAccount, forward int.MinValue as
        /// the databaseId.
        /// </summary>
        public int AccountId(string ledgerCode, string accountCode)
        {
            return AccountId(ledgerCode, accountCode, int.MinValue);
        }

        public int AccountId(string ledgerCode, string accountCode, int databaseId)
        {
            if (string.IsNullOrWhiteSpace(ledgerCode))
                throw new EmptyArgumentException(nameof(ledgerCode));

            if (string.IsNullOrWhiteSpace(accountCode))
                throw new EmptyArgumentException(nameof(accountCode));

            return BusinessObject.AccountId(ledgerCode, accountCode, databaseId);
        }

        public string AccountTitle(string ledgerCode, string accountCode)
        {
            if (string.IsNullOrWhiteSpace(ledgerCode))
                throw new EmptyArgumentException(nameof(ledgerCode));

            if (string.IsNullOrWhiteSpace(accountCode))
                throw new EmptyArgumentException(nameof(accountCode));

            return BusinessObject.AccountTitle(ledgerCode, accountCode);
        }

        public bool CanModifyAccountsInLedger(string ledgerCode)
        {
            if (string.IsNullOrWhiteSpace(ledgerCode))
                throw new EmptyArgumentException(nameof(ledgerCode));

            // Both permission checks call the same business object method; only the final flag
            // differs, false here and true for CanCreateAccountsInLedger.
            return BusinessObject.CanModifyAccountsInLedger(ledgerCode, false);
        }

        public bool CanCreateAccountsInLedger(string ledgerCode)
        {
            if (string.IsNullOrWhiteSpace(ledgerCode))
                throw new EmptyArgumentException(nameof(ledgerCode));

            return BusinessObject.CanModifyAccountsInLedger(ledgerCode, true);
        }

        public IsInUse CheckAccount(int accountId)
        {
            return CheckAccount(accountId, int.MinValue);
        }

        /// <summary>
        /// Unlike the code-based overloads, no argument is validated here; the id and databaseId go
        /// straight to the business object.
        /// </summary>
        public IsInUse CheckAccount(int accountId, int databaseId)
        {
            return BusinessObject.CheckAccount(accountId, databaseId);
        }

        public IsInUse CheckAccount(string ledgerCode, string accountCode)
        {
            return CheckAccount(ledgerCode, accountCode, int.MinValue);
        }

        public IsInUse CheckAccount(string ledgerCode, string accountCode, int databaseId)
        {
            if (string.IsNullOrWhiteSpace(ledgerCode))
                throw new EmptyArgumentException(nameof(ledgerCode));

            if (string.IsNullOrWhiteSpace(accountCode))
                throw new EmptyArgumentException(nameof(accountCode));

            return BusinessObject.CheckAccount(ledgerCode, accountCode, databaseId);
        }

        public bool IsAccountCodeValid(string ledgerCode, string accountCode)
        {
            if (string.IsNullOrWhiteSpace(ledgerCode))
                throw new EmptyArgumentException(nameof(ledgerCode));

            if (string.IsNullOrWhiteSpace(accountCode))
                throw new EmptyArgumentException(nameof(accountCode));

            return BusinessObject.IsAccountCodeValid(ledgerCode, accountCode);
        }

        public bool IsAccountInUse(string ledgerCode, string accountCode)
        {
            if (string.IsNullOrWhiteSpace(ledgerCode))
                throw new EmptyArgumentException(nameof(ledgerCode));

            if (string.IsNullOrWhiteSpace(accountCode))
                throw new EmptyArgumentException(nameof(accountCode));

            return BusinessObject.IsAccountInUse(ledgerCode, accountCode);
        }

        /// <summary>
        /// Only the account code is passed, with no ledger, so uniqueness is judged by the business
        /// object across whatever scope it uses.
        /// </summary>
        public bool IsAccountUnique(string accountCode)
        {
            if (string.IsNullOrWhiteSpace(accountCode))
                throw new EmptyArgumentException(nameof(accountCode));

            return BusinessObject.IsAccountUnique(accountCode);
        }

        public AccountPaymentInformation PaymentInformation(string ledgerCode, string accountCode)
        {
            if (string.IsNullOrWhiteSpace(ledgerCode))
                throw new EmptyArgumentException(nameof(ledgerCode));

            if (string.IsNullOrWhiteSpace(accountCode))
                throw new EmptyArgumentException(nameof(accountCode));

            // Load supplies the not-found and permission checks. The bank fields are then renamed,
            // for example BankMediaType becomes PaymentMethod and BankReference becomes
            // UserReference.
            var account = Load(ledgerCode, accountCode);

            var paymentInfo = new AccountPaymentInformation
            {
                AccountNumber = account.BankAccountNumber,
                AccountType   = account.BankAccountType,
                PaymentMethod = account.BankMediaType,
                SortCode      = account.BankSortCode,
                UserReference = account.BankReference
            };

            return paymentInfo;
        }

        public Domain.Accounting.Account TaxAccount(string nominalCode, DateTime documentDate)
        {
            if (string.IsNullOrWhiteSpace(nominalCode))
                throw new EmptyArgumentException(nameof(nominalCode));

            // The business object chooses the tax account from the nominal code and document date.
            // A null result becomes a FrameworkException naming both.
            var netItem = BusinessObject.TaxAccount(nominalCode, documentDate);

            if (netItem == null)
                throw new FrameworkException($"Unable to find tax account for nominal: {nominalCode} and date: {documentDate}");

            return ConvertFromNetDataItem<Domain.Accounting.Account>(netItem);
        }

        public LedgerAccount TaxAccountCode(string nominalCode, DateTime documentDate)
        {
            if (string.IsNullOrWhiteSpace(nominalCode))
                throw new EmptyArgumentException(nameof(nominalCode));

            // ledgerCode starts empty and is filled through the ref argument by the business
            // object call.
            var ledgerCode = string.Empty;

            // The call and its ref output run under the shared
            // BusinessObjectServiceBaseLock._lock, which serialises this call with any other code
            // that takes the same lock.
            lock (BusinessObjectServiceBaseLock._lock)
            {
                var code = BusinessObject.TaxAccountCode(nominalCode, documentDate, ref ledgerCode);

                // A blank returned code means no tax account was found. In that case the ledger
                // code written through ref is not used.
                if (string.IsNullOrWhiteSpace(code))
                    throw new FrameworkException($"Unable to find tax account code for nominal: {nominalCode} and date: {documentDate}");

                return new LedgerAccount { LedgerCode = ledgerCode, AccountCode = code };
            }
        }

        /// <summary>
        /// All three arguments must be non-blank; the value is read through the business object by
        /// field name, not by user field id.
        /// </summary>
        public string UserfieldValue(string ledgerCode, string accountCode, string userFieldName)
        {
            if (string.IsNullOrWhiteSpace(ledgerCode))
                throw new EmptyArgumentException(nameof(ledgerCode));

            if (string.IsNullOrWhiteSpace(accountCode))
                throw new EmptyArgumentException(nameof(accountCode));

            if (string.IsNullOrWhiteSpace(userFieldName))
                throw new EmptyArgumentException(nameof(userFieldName));

            return BusinessObject.UserFieldValue(ledgerCode, accountCode, userFieldName);
        }

        #region Helper Methods

        /// <summary>
        /// Left-joins accounts to their index rows on ledger and account code. An account with no
        /// index rows still yields one row, and an account with three index rows yields three.
        /// </summary>
        private IQueryable<CoreAccount> IndexedAccounts(LoadOptions options)
        {
            var accounts = RestrictedAccounts(options.SecurityFilter);

            var indices = DataContext.AccountIndices.AsQueryable();

            var results = from account in accounts
                          join index in indices
                              on new { account.LedgerCode, account.Code } equals new { index.LedgerCode, Code = index.AccountCode }
                              into indexCheck
                          from index in indexCheck.DefaultIfEmpty()
                          select new IndexedDataItem<CoreAccount>
                          {
                              DataItem = account,
                              IndexValue = index.Value
                          };

            // Grouping by DataItem collapses the rows back to one per account, so an account
            // appears once if any of its index rows passed the filter. Order and paging run after
            // grouping, so a page counts accounts, not index rows.
            return results
                .ApplyFilter(options) // we have to filter on heavily flattened item so cannot rely on preventive pass
                .GroupBy(q => q.DataItem)
                .Select(g => g.Key)
                .ApplyOrder(options)
                .ApplyPagination(options);
        }

        /// <summary>
        /// Applies the joins to comments, name accounts, tax accounts, bank information and sub-contract accounts
        /// </summary>
        /// <param name="accounts">An unjoined account query result</param>
        /// <returns>A list of accounts constructed from the passed query with the joins appended</returns>
        private List<Domain.Accounting.Account> ApplyJoins(IQueryable<CoreAccount> accounts)
        {
            // Every GroupJoin below keeps each account and takes only the first matching related
            // row, or null when there is none. Extra matches are dropped, so the output has one
            // entry per input account.
            var allComments = DataContext.Comments.AsQueryable();

            var results = accounts
                .GroupJoin(
                    allComments,
                    account => account.CommentId,
                    comment => comment.Id,
                    (account, comments) => new { Account = account, Comment = comments.DefaultIfEmpty().FirstOrDefault() });

            var allNameAccounts = DataContext.NameAccounts.AsQueryable();

            // Name accounts are matched on the pair of ledger code and account code, as are the
            // tax, bank and sub-contract joins that follow.
            var resultsWithNames = results
                .GroupJoin(
                    allNameAccounts,
                    x => new { x.Account.LedgerCode, x.Account.Code },
                    nameAccount => new { LedgerCode = nameAccount.LedgerCode, Code = nameAccount.Code },
                    (x, nameAccounts) => new { x.Account, x.Comment, NameAccount = nameAccounts.DefaultIfEmpty().FirstOrDefault() });

            var allTaxAccounts = DataContext.TaxAccounts.AsQueryable();

            var resultsWithNamesTaxes = resultsWithNames
                .GroupJoin(
                    allTaxAccounts,
                    x => new { x.Account.LedgerCode, x.Account.Code },
                    taxAccount => new { LedgerCode = taxAccount.LedgerCode, Code = taxAccount.Code },
                    (x, taxAccounts) => new { x.Account, x.Comment, x.NameAccount, TaxAccount = taxAccounts.DefaultIfEmpty().FirstOrDefault() });

            var allNameBankInfos = DataContext.NameBankInfo.AsQueryable();

            var resultsWithNamesTaxesNins = resultsWithNamesTaxes
                .GroupJoin(
                    allNameBankInfos,
                    x => new { x.Account.LedgerCode, x.Account.Code },
                    nameBankInfo => new { LedgerCode = nameBankInfo.LedgerCode, Code = nameBankInfo.Code },
                    (x, nameBankInfos) => new { x.Account, x.Comment, x.NameAccount, x.TaxAccount, NameBankInfo = nameBankInfos.DefaultIfEmpty().FirstOrDefault() });

            var allSubContractAccounts = DataContext.SubContractAccounts.AsQueryable();

            // ToList runs the whole combined query once. The comment assignment and the
            // constructor calls below work on the in-memory results.
            var resultsWithNamesTaxesNinsSubContracts = resultsWithNamesTaxesNins.GroupJoin(
                allSubContractAccounts,
                    x => new { x.Account.LedgerCode, x.Account.Code },
                    subContractAccount => new { LedgerCode = subContractAccount.LedgerCode, Code = subContractAccount.Code },
                    (x, subContractAccounts) => new { x.Account, x.Comment, x.NameAccount, x.TaxAccount, x.NameBankInfo, SubContract = subContractAccounts.DefaultIfEmpty().FirstOrDefault() })
                .ToList();

            // The matched comment is stored on the core account entity before construction,
            // because the domain constructor receives the comment only through that entity.
            resultsWithNamesTaxesNinsSubContracts.ForEach(x => { x.Account.Comment = x.Comment; });

            // Each domain account is built from the core entity plus the four related rows, any of
            // which may be null when no match was found.
            return resultsWithNamesTaxesNinsSubContracts.Select(x => new Domain.Accounting.Account(
                x.Account,
                x.NameAccount,
                x.TaxAccount,
                x.NameBankInfo,
                x.SubContract)).ToList();
        }

        #endregion
    }
}
