/*
 * Reads, creates, changes, deletes, validates and searches bank accounts, reading through the
 * DataContext's LINQ queries and writing through the IPSFBO_Accounts business object. Every
 * DataContext read of bank accounts passes through ApplySecurityAndFilters, which applies the
 * caller's load options, the active company and, for non-admin users, the group access level. Full
 * account loads then go through ApplyJoins, which attaches each account's comment and, when bank
 * account security is on, drops accounts whose nominal view role the user may not see. Writes fill
 * a PSFCI_BankAccount item from the domain object, send it to UpdateData and check the outcome
 * with EnsureBusinessObjectSuccess.
 */
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Constants;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using MELRETIXNetObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Braremex.Application.Services
{
    /// <summary>
    /// The base class is parameterised with the domain type, the PSFCI_BankAccount field indices
    /// and the accounts business object that every write below goes through.
    /// </summary>
    public class BankAccountService : NetDataItemServiceBase<BankAccount, PSFCI_BankAccount.FieldIndices, IPSFBO_Accounts>,
        IBankAccountService
    {
        public BankAccountService(IPSFSession melretixNetSession, IPSFBO_Accounts businessObject, IStandardDataContext dataContext)
            : base(melretixNetSession, businessObject, dataContext)
        { }

        /// <summary>
        /// Being expression-bodied, this property calls Log.CreateFor on each access rather than
        /// once per instance.
        /// </summary>
        protected override Log Log => Log.CreateFor<BankAccountService>();

        /// <summary>
        /// Uses view-only options built here and, unlike the overload taking options, does not call
        /// ValidateFor on them.
        /// </summary>
        public List<BankAccount> LoadAll()
        {
            Log.Debug("Loading all bank accounts...");

            var bankAccounts = DataContext.BankAccounts.AsQueryable();
            bankAccounts = ApplySecurityAndFilters(bankAccounts, LoadOptions.ViewOnly());

            // ApplyJoins runs the query, so the count logged below is taken after the nominal role
            // filtering for non-admin users.
            var results = ApplyJoins(bankAccounts);

            Log.Debug($"{results.Count} bank accounts loaded.");
            return results;
        }

        public List<BankAccount> LoadAll(LoadOptions options)
        {
            if (options == null)
                throw new ArgumentNullException("options");

            // Checks the caller's options against BankAccount before they reach the query.
            options.ValidateFor<BankAccount>();

            Log.Debug($"Loading all bank accounts with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");

            var bankAccounts = DataContext.BankAccounts.AsQueryable();
            bankAccounts = ApplySecurityAndFilters(bankAccounts, options);

            var results = ApplyJoins(bankAccounts);

            Log.Debug($"{results.Count} bank accounts loaded.");
            return results;
        }

        public List<BankAccountHeader> LoadHeaders() => LoadHeaders(LoadOptions.ViewOnly());

        public List<BankAccountHeader> LoadHeaders(LoadOptions options)
        {
            if (options == null)
                throw new ArgumentNullException("options");

            options.ValidateFor<BankAccount>();

            Log.Debug($"Loading bank account headers with filter '{options.Filter}', order: '{options.Order}' and security: '{options.SecurityFilter}'");

            var bankAccounts = DataContext.BankAccounts.AsQueryable();
            bankAccounts = ApplySecurityAndFilters(bankAccounts, options);

            // Headers skip ApplyJoins, so no comment is attached and the nominal view-role check
            // is not applied here; only the load options, company and access level filters limit
            // the rows.
            var results = bankAccounts.Select(x => new BankAccountHeader
            {
                Id = x.Id,
                SortCode = x.SortCode,
                Code = x.Code,
                Title = x.Title,
            }).ToList();

            Log.Debug($"{results.Count} bank account headers loaded.");
            return results;
        }

        public BankAccount Load(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
                throw new EmptyArgumentException("code");

            Log.Debug($"Loading bank account with code '{code}'...");

            // The code filter is added before security, so an account outside the user's company
            // or access level is reported below as not found rather than as forbidden.
            var bankAccounts = DataContext.BankAccounts.AsQueryable().Where(x => x.Code == code);
            bankAccounts = ApplySecurityAndFilters(bankAccounts, LoadOptions.ViewOnly());

            // SingleOrDefault runs over the materialised list: no match gives null and the
            // not-found error, while two accounts sharing the code would throw
            // InvalidOperationException.
            var result = ApplyJoins(bankAccounts).SingleOrDefault();
            if (result == null)
            {
                var message = $"A bank account with code '{code}' could not be found";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            // Admin users skip every permission check below and get the account as loaded.
            if (!MelretixNetSession.UserIsInAdminGroup)
            {
                // With a group access level of 3, an account at level 4 is refused and one at
                // level 3 passes.
                if (result.AccessLevel > MelretixNetSession.GroupAccessLevel)
                {
                    var message = $"You do not have permission to access the bank account with code '{code}'.";
                    Log.Debug(message);
                    throw new FrameworkException(message);
                }

                if (MelretixNetSession.IsSecurityEnabled(MELRETIXNetSession.SecurityEntity.BankAccounts))
                {
                    // The nominal row is looked up by the account's NominalCode; when security is
                    // on, an account whose nominal is missing cannot be loaded at all.
                    var nominal = DataContext.Nominals.AsQueryable().SingleOrDefault(x => x.Code == result.NominalCode);

                    if (nominal == null)
                    {
                        string message = $"The nominal '{result.NominalCode}' linked to the bank account with code '{code}' could not be found.";
                        Log.Debug(message);
                        throw new FrameworkException(message);
                    }

                    // A superuser is refused only when the nominal's view role is the no-access
                    // role; any other role, or none, lets them through.
                    if (MelretixNetSession.IsSuperUser && nominal.RoleView == AppConstants.NoAccessRole)
                    {
                        var message = $"You do not have permission to access the bank account with code '{code}'.";
                        Log.Debug(message);
                        throw new FrameworkException(message);
                    }

                    var securityRoles = DataContext.UserGroupRoles.AsQueryable().Where(r => r.UserGroup == this.MelretixNetSession.UserGroup);

                    // A non-superuser is refused when the nominal has a view role that no role of
                    // their user group matches by name; a null view role leaves the account open.
                    if (!MelretixNetSession.IsSuperUser && nominal.RoleView != null)
                    {
                        if (!securityRoles.Any(r => r.Name == nominal.RoleView))
                        {
                            var message = $"You do not have permission to access the bank account with code '{code}'.";
                            Log.Debug(message);
                            throw new FrameworkException(message);
                        }
                    }
                }
            }

            Log.Debug($"Bank account '{code}' loaded.");

            return result;
        }

        public async Task<BankAccount> Add(BankAccount bankAccount)
        {
            if (bankAccount == null)
                throw new ArgumentNullException(nameof(bankAccount));

            if (string.IsNullOrWhiteSpace(bankAccount.Code))
                throw new EmptyArgumentException("Code");

            // A code of 13 characters is refused here before any business object call; 12 is
            // accepted.
            if (bankAccount.Code.Length > 12)
                throw new FrameworkException("The maximum length for an account code is 12 characters");

            // The blocking business object calls run on a thread pool thread and the awaited task
            // hands back the converted account.
            return await Task.Run(() =>
            {
                Log.Debug("Adding new bankAccount");

                MELRETIXNetObjects.IPSFNetDataItem item = new MELRETIXNetObjects.PSFCI_BankAccount();

                PopulateNetDataItemProperties(item, bankAccount);

                var result = BusinessObject.UpdateData(item);
                EnsureBusinessObjectSuccess(result);

                // The account is read back by code after saving, so the returned object reflects
                // what the business object stored rather than the values passed in.
                item = BusinessObject.BankAccount(bankAccount.Code);

                return ConvertFromNetDataItem<BankAccount>(item);
            });
        }

        public async Task<BankAccount> Update(BankAccount bankAccount)
        {
            if (bankAccount == null)
                throw new ArgumentNullException("bankAccount");

            return await Task.Run(() =>
            {
                Log.Debug("Updating existing bank account");
                var item = BusinessObject.BankAccount(bankAccount.Code);
                // Only an item in the Clean state is accepted; null or any other state is reported
                // as not found.
                if (item == null || item.State != DataStates.Clean)
                {
                    var message = $"The bankAccount '{bankAccount.Code}' could not be found.";
                    Log.Debug(message);
                    throw new FrameworkException(message);
                }

                PopulateNetDataItemProperties(item, bankAccount);

                var result = BusinessObject.UpdateData(item);
                EnsureBusinessObjectSuccess(result);

                // The same item that was saved is converted; unlike Add, nothing is read back.
                return ConvertFromNetDataItem<BankAccount>(item);
            });
        }

        public void Delete(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
                throw new EmptyArgumentException("code");

            Log.Debug("Deleting bankAccount");

            var item = BusinessObject.BankAccount(code);
            if (item == null || item.State != DataStates.Clean)
            {
                var message = $"The bankAccount'{code}' could not be found.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            // MarkDeleted only flags the item; the UpdateData call that follows carries out the
            // delete.
            item.MarkDeleted();
            var result = BusinessObject.UpdateData(item);
            EnsureBusinessObjectSuccess(result);
        }

        public List<BankAccountHeader> Search(SearchRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // Bolt on a search term to the end of the filter.
            if (!string.IsNullOrWhiteSpace(request.Filter) && !string.IsNullOrWhiteSpace(request.SearchTerm))
                request.Filter = $"({request.Filter}) && ";

            // For Filter "Active", term ab"c and CodeOnly false, the filter becomes (Active) &&
            // (Code.Contains("ab""c") || Title.Contains("ab""c")); each double quote in the term
            // is doubled before it goes inside the quoted literal.
            if (!string.IsNullOrWhiteSpace(request.SearchTerm))
            {
                var searchTerm = request.SearchTerm.Replace("\"", "\"\"");

                if (request.CodeOnly)
                    request.Filter = $"{request.Filter}Code.Contains(\"{searchTerm}\")";
                else
                    request.Filter = $"{request.Filter}(Code.Contains(\"{searchTerm}\") || Title.Contains(\"{searchTerm}\"))";
            }

            // The request itself is passed as the load options, so the rebuilt filter goes through
            // ValidateFor and ApplySecurityAndFilters, and the caller's request object keeps the
            // changed Filter afterwards.
            return LoadHeaders(request);
        }

        public async Task<ValidationResult> Validate(BankAccount bankAccount)
        {
            if (bankAccount == null)
                throw new ArgumentNullException("bankAccount");

            return await Task.Run(() =>
            {
                var item = new PSFCI_BankAccount();

                PopulateNetDataItemProperties(item, bankAccount);

                // Only validates the filled item; nothing is saved, and the business object's
                // result is turned into a ValidationResult.
                var validationResult = BusinessObject.ValidateData(item);
                return CreateValidationResult(validationResult);
            });
        }

        public IsInUse CheckBankAccount(string bankAccountCode)
        {
            if (string.IsNullOrWhiteSpace(bankAccountCode))
                throw new EmptyArgumentException("bankAccountCode");

            // The business object's answer is returned unchanged.
            return BusinessObject.CheckBankAccount(bankAccountCode);
        }

        public void RecalculateBalance(string bankAccountCode)
        {
            if (string.IsNullOrWhiteSpace(bankAccountCode))
                throw new EmptyArgumentException("bankAccountCode");

            using (var dal = new MELRETIXNetDal())
            {
                dal.SetSession(MelretixNetSession);

                // The stored procedure name is qualified with the session's active database and
                // receives the account code as @Bank_Account; the using block disposes the data
                // layer object once the call returns or throws.
                dal.ExecSP($"{MelretixNetSession.ActiveDatabase}.dbo.MELRETIX_RECALC_BANK_BALANCES", false, new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@Bank_Account",
                    Value = bankAccountCode,
                });
            }
        }

        // ------------ Private Methods

        // Apply the security checks to the incoming queryable collection
        private IQueryable<BankAccount> ApplySecurityAndFilters(IQueryable<BankAccount> queryable, LoadOptions loadOptions)
        {
            // Load options are applied first, then the active company filter, then the access
            // level filter for non-admin users.
            queryable = queryable.ApplyLoadOptions(loadOptions);

            queryable = queryable.Where(x => x.CompanyCode == MelretixNetSession.ActiveCompany);

            if (MelretixNetSession.UserIsInAdminGroup)
                return queryable;

            // An account passes only when its AccessLevel is at or below the group's level, for
            // example level 2 passes for a group at level 2.
            queryable = queryable.Where(x => x.AccessLevel <= MelretixNetSession.GroupAccessLevel);

            return queryable;
        }

        // Apply query joins to the incoming collection of bank accounts so that there is a comment attached at the end.
        private List<BankAccount> ApplyJoins(IQueryable<BankAccount> bankAccounts)
        {
            // Each GroupJoin with FirstOrDefault acts as a left join: an account with no matching
            // comment or nominal still appears, with null in that slot, and ToList runs the whole
            // query once here.
            var full = bankAccounts
                              .GroupJoin(
                                  DataContext.Comments.AsQueryable(),
                                  bankAccount => bankAccount.CommentId,
                                  comment => comment.Id,
                                  (bankAccount, comments) => new
                                  {
                                      BankAccount = bankAccount,
                                      Comment = comments.DefaultIfEmpty().FirstOrDefault()
                                  })
                              .GroupJoin(
                                  DataContext.Nominals.AsQueryable(),
                                  x => x.BankAccount.NominalCode,
                                  nominal => nominal.Code,
                                  (x, nominal) => new
                                  {
                                      x.BankAccount,
                                      x.Comment,
                                      Nominal = nominal.FirstOrDefault()
                                  })
                              .ToList();

            // Only the comment is copied onto the account; the nominal is kept in the anonymous
            // row solely for the role filtering below.
            full.ForEach(x => x.BankAccount.Comment = x.Comment);

            if (MelretixNetSession.UserIsInAdminGroup)
            {
                return full.Select(x => x.BankAccount).ToList();
            }
            else
            {
                if (MelretixNetSession.IsSecurityEnabled(MELRETIXNetSession.SecurityEntity.BankAccounts))
                {
                    var securityRoles = DataContext.UserGroupRoles.AsQueryable().Where(r => r.UserGroup == this.MelretixNetSession.UserGroup);

                    // Superusers see every account except those whose nominal's view role is the
                    // no-access role; other users see an account only when its nominal has no view
                    // role or their user group holds that role. An account whose nominal row is
                    // missing is left out, as Load refuses it while security is on.
                    return (MelretixNetSession.IsSuperUser ? full.Where(x => x.Nominal != null && (x.Nominal.RoleView == null || x.Nominal.RoleView != AppConstants.NoAccessRole)) : full.Where(x => x.Nominal != null && (x.Nominal.RoleView == null || securityRoles.Any(r => r.Name == x.Nominal.RoleView)))).Select(x => x.BankAccount).ToList();
                }

                // With bank account security off, non-admin users get every row that passed
                // ApplySecurityAndFilters.
                return full.Select(x => x.BankAccount).ToList();
            }
        }
    }
}
