/*
 * Manages the payment terms attached to accounts. Reads are LINQ queries on the data context,
 * limited to the session's active company. Writes go through the business object: it loads the
 * owning account, changes that account's list of associated terms and saves the whole account.
 * Add, Update and Validate run their work inside Task.Run, while Delete runs on the caller's
 * thread. Every write first needs non-blank ledger and account codes and an account whose state is
 * CS_Exists.
 */
using Braremex.Domain.Accounting;
using Braremex.Domain.Exceptions;
using MELRETIXNetObjects;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Braremex.Application.Common.Accounting;
using Braremex.Data.Common;
using Braremex.Domain;
namespace Braremex.Application.Services
{
    /// <summary>
    /// The generic arguments tie the base class to the AccountPaymentTerm domain type, the
    /// PSFCI_AccountTerm field indices and the accounts business object.
    /// </summary>
    public class AccountPaymentTermService : NetDataItemServiceBase<AccountPaymentTerm, PSFCI_AccountTerm.FieldIndices, IPSFBO_Accounts>,
                                     IAccountPaymentTermService
    {
        public AccountPaymentTermService(IPSFSession melretixNetSession, IPSFBO_Accounts businessObject, IStandardDataContext dataContext)
            : base(melretixNetSession, businessObject, dataContext)
        {
        }

        /// <summary>
        /// An expression-bodied property, so CreateFor runs again on each access to Log.
        /// </summary>
        protected override Braremex.Common.Log Log => Braremex.Common.Log.CreateFor<AccountPaymentTermService>();

        #region load

        #region For Account Id
        /// <summary>
        /// Terms are matched on ledger and account codes, not on an account ID, so the ID is first
        /// resolved to the account's codes. An unknown ID throws FrameworkException.
        /// SingleOrDefault also throws if more than one account has that ID.
        /// </summary>
        public List<AccountPaymentTerm> LoadAllForAccount(int accountId)
        {
            Log.Debug($"Loading all payment terms for account with ID '{accountId}'...");

            CoreAccount account = DataContext.CoreAccounts.AsQueryable().SingleOrDefault(x => x.Id == accountId);
            if (account == null)
            {
                var msg = $"An account with ID '{accountId}' could not be found.";
                Log.Debug(msg);
                throw new FrameworkException(msg);
            }

            // Nothing executes yet: the security filter is added to this query before ToList runs
            // it.
            IQueryable<AccountPaymentTerm> queryable = DataContext.AccountPaymentTerms.AsQueryable().Where(x => x.LedgerCode == account.LedgerCode && x.AccountCode == account.Code);
            queryable = ApplySecurityAndFilters(queryable, LoadOptions.ViewOnly());

            List<AccountPaymentTerm> list = queryable.ToList();
            Log.Debug($"{list.Count} payment terms loaded.");
            return list;
        }

        #endregion

        #region For Ledger/Account

        /// <summary>
        /// No account lookup is done here, so an unknown ledger/account pair returns an empty list
        /// rather than throwing.
        /// </summary>
        public List<AccountPaymentTerm> LoadAllForAccount(string ledger, string account)
        {
            // Null, empty and whitespace-only codes are all rejected.
            if (string.IsNullOrWhiteSpace(ledger)) { throw new EmptyArgumentException(nameof(ledger)); }
            if (string.IsNullOrWhiteSpace(account)) { throw new EmptyArgumentException(nameof(account)); }

            Log.Debug("Loading all payment terms for account " + ledger + "/" + account);

            IQueryable<AccountPaymentTerm> queryable = DataContext.AccountPaymentTerms.AsQueryable().Where(x => x.LedgerCode == ledger && x.AccountCode == account);
            queryable = ApplySecurityAndFilters(queryable, LoadOptions.ViewOnly());

            List<AccountPaymentTerm> list = queryable.ToList();
            Log.Debug($"{list.Count} payment terms loaded.");
            return list;
        }
        #endregion
        #endregion

        public async Task<AccountPaymentTerm> Add(AccountPaymentTerm paymentTerm)
        {
            if (paymentTerm == null) { throw new ArgumentNullException(nameof(paymentTerm)); }
            if (string.IsNullOrWhiteSpace(paymentTerm.LedgerCode)) { throw new EmptyArgumentException(nameof(paymentTerm.LedgerCode)); }
            if (string.IsNullOrWhiteSpace(paymentTerm.AccountCode)) { throw new EmptyArgumentException(nameof(paymentTerm.AccountCode)); }

            return await Task.Run(() =>
            {
                Log.Debug("Adding new payment term");

                // Terms are not saved on their own: each change goes through the owning account
                // item.
                IPSFNetDataItem account = BusinessObject.Account(paymentTerm.LedgerCode, paymentTerm.AccountCode);
                if (account == null || account.State != DataStates.CS_Exists)
                {
                    throw new FrameworkException("Unable to find account associated with this payment term");
                }

                IPSFNetDataItem dataItem = new PSFCI_AccountTerm();
                PopulateNetDataItemProperties(dataItem, paymentTerm);

                // The new item becomes part of the account only when UpdateData on the account
                // succeeds.
                account.AssocList(DataTypes.CI_AccountTerm).Append(dataItem);
                MELRETIXBusinessObjectBase.StatusUpdateResult result = BusinessObject.UpdateData(account);
                EnsureBusinessObjectSuccess(result);

                // Returns the same item instance that was appended, read after UpdateData has run.
                return ConvertFromNetDataItem<AccountPaymentTerm>(dataItem);
            });
        }

        public async Task<AccountPaymentTerm> Update(AccountPaymentTerm paymentTerm)
        {
            if (paymentTerm == null) { throw new ArgumentNullException(nameof(paymentTerm)); }
            if (string.IsNullOrWhiteSpace(paymentTerm.LedgerCode)) { throw new EmptyArgumentException(nameof(paymentTerm.LedgerCode)); }
            if (string.IsNullOrWhiteSpace(paymentTerm.AccountCode)) { throw new EmptyArgumentException(nameof(paymentTerm.AccountCode)); }

            return await Task.Run(() =>
            {
                Log.Debug("Updating existing payment term");

                IPSFNetDataItem account = BusinessObject.Account(paymentTerm.LedgerCode, paymentTerm.AccountCode);
                if (account == null || account.State != DataStates.CS_Exists)
                {
                    throw new FrameworkException("Unable to find account associated with this payment term.");
                }

                // The search is on the Id field within this account's terms only, so the Id of a
                // term held by another account is not found.
                IPSFNetDataItem dataItem = account.AssocList(DataTypes.CI_AccountTerm).FindItem((int)PSFCI_AccountTerm.FieldIndices.Id, paymentTerm.Id);

                // An item in any state other than CS_Exists counts as missing.
                if (dataItem == null || dataItem.State != DataStates.CS_Exists)
                {
                    // The message shows the profile code, not the Id that was searched for.
                    string msg = $"The payment term '{paymentTerm.ProfileCode}' could not be found.";
                    Log.Debug(msg);
                    throw new FrameworkException(msg);
                }

                // Overwrites the found item's fields in place; they are saved by the account
                // update below.
                PopulateNetDataItemProperties(dataItem, paymentTerm);

                MELRETIXBusinessObjectBase.StatusUpdateResult result = BusinessObject.UpdateData(account);
                EnsureBusinessObjectSuccess(result);

                return ConvertFromNetDataItem<AccountPaymentTerm>(dataItem);
            });
        }

        /// <summary>
        /// Runs synchronously, unlike Add and Update, but with the same checks on the account and
        /// the term.
        /// </summary>
        public void Delete(AccountPaymentTerm paymentTerm)
        {
            if (paymentTerm == null) { throw new ArgumentNullException(nameof(paymentTerm)); }
            if (string.IsNullOrWhiteSpace(paymentTerm.LedgerCode)) { throw new EmptyArgumentException(nameof(paymentTerm.LedgerCode)); }
            if (string.IsNullOrWhiteSpace(paymentTerm.AccountCode)) { throw new EmptyArgumentException(nameof(paymentTerm.AccountCode)); }

            Log.Debug("Deleting payment term");
            IPSFNetDataItem account = BusinessObject.Account(paymentTerm.LedgerCode, paymentTerm.AccountCode);
            if (account == null || account.State != DataStates.CS_Exists)
            {
                throw new FrameworkException("Unable to find account associated with this payment term");
            }

            IPSFNetDataItem dataItem = account.AssocList(DataTypes.CI_AccountTerm).FindItem((int)PSFCI_AccountTerm.FieldIndices.Id, paymentTerm.Id);
            if (dataItem == null || dataItem.State != DataStates.CS_Exists)
            {
                string msg = "The payment term '" + paymentTerm.ProfileCode + "' could not be found.";
                Log.Debug(msg);
                throw new FrameworkException(msg);
            }
            // Only flags the item as deleted; it is removed when the account is updated.
            dataItem.MarkDeleted();

            MELRETIXBusinessObjectBase.StatusUpdateResult result = BusinessObject.UpdateData(account);
            EnsureBusinessObjectSuccess(result);
        }

        /// <summary>
        /// Only null is rejected here, so blank ledger or account codes reach the business object's
        /// own validation.
        /// </summary>
        public async Task<ValidationResult> Validate(AccountPaymentTerm paymentTerm)
        {
            if (paymentTerm == null) { throw new ArgumentNullException(nameof(paymentTerm)); }

            return await Task.Run(() =>
            {
                // The item is created detached from any account, so validating it saves nothing.
                PSFCI_AccountTerm dataItem = new PSFCI_AccountTerm();
                PopulateNetDataItemProperties(dataItem, paymentTerm);

                MELRETIXBusinessObjectBase.StatusUpdateResult result = BusinessObject.ValidateData(dataItem);
                return CreateValidationResult(result);
            });
        }

        /// <summary>
        /// Load options are applied first, then rows are limited to the session's active company.
        /// </summary>
        private IQueryable<AccountPaymentTerm> ApplySecurityAndFilters(IQueryable<AccountPaymentTerm> queryable, LoadOptions loadOptions)
        {
            queryable = queryable.ApplyLoadOptions(loadOptions);
            return queryable.Where(x => x.CompanyCode == MelretixNetSession.ActiveCompany);
        }
    }
}
