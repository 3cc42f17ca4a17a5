/*
 * Reads and writes account indices, the index entries attached to a ledger account. Reads use the
 * data context as queryables. They check that the account exists, filter indices by ledger and
 * account code, load them view-only, and fill in titles through ApplyJoins. Writes use the
 * business object instead. Each write loads the owning account, then adds, edits or marks deleted
 * an item in the account's index association list. It then saves the whole account with UpdateData
 * and checks the result with EnsureBusinessObjectSuccess. Add and Update run this work inside
 * Task.Run, while Delete runs on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Braremex.Application.Common.Accounting;
using Braremex.Application.Common.Generics;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Exceptions;
using MELRETIXNetObjects;

namespace Braremex.Application.Services
{
    public class AccountIndexService : NetDataItemServiceBase<AccountIndex, PSFCI_AccountIndex.FieldIndices, IPSFBO_Accounts>, IAccountIndexService
    {
        public AccountIndexService(IPSFSession melretixNetSession, IPSFBO_Accounts businessObject, IStandardDataContext dataContext) : base(melretixNetSession, businessObject, dataContext)
        {
        }

        /// <summary>
        /// Each access calls Log.CreateFor, so a logger is obtained on every log call rather than
        /// held in a field.
        /// </summary>
        protected override Log Log { get { return Log.CreateFor<AccountIndexService>(); } }

        public List<AccountIndex> LoadAllForAccount(int accountId)
        {
            Log.Debug($"Loading all indices for account with ID '{accountId}'.");

            // SingleOrDefault returns null when no account has this Id, which is handled below. It
            // throws if more than one account matches.
            var account = DataContext.CoreAccounts.AsQueryable().SingleOrDefault(x => x.Id == accountId);
            if (account == null)
            {
                var errorMessage = $"Unable to locate an account with ID '{accountId}'";
                Log.Debug(errorMessage);
                throw new FrameworkException(errorMessage);
            }
            // get all indices for this account
            IQueryable<AccountIndex> accountIndices = DataContext.AccountIndices.AsQueryable().Where(x => x.LedgerCode == account.LedgerCode && x.AccountCode == account.Code);
            // The load options go on the filtered query before ApplyJoins materialises it, so they
            // apply to every index returned.
            accountIndices = accountIndices.ApplyLoadOptions(LoadOptions.ViewOnly());
            // load indices titles
            var accountIndexList = ApplyJoins(accountIndices);

            Log.Debug($"{accountIndexList.Count} indices loaded.");
            return accountIndexList;
        }

        /// <summary>
        /// Both codes must be non-blank, and whitespace-only counts as empty. The account lookup
        /// below only proves the account exists, because the index filter uses the passed codes
        /// directly.
        /// </summary>
        public List<AccountIndex> LoadAllForAccount(string ledgerCode, string accountCode)
        {
            if (string.IsNullOrWhiteSpace(ledgerCode))
            {
                throw new EmptyArgumentException("ledgerCode");
            }
            if (string.IsNullOrWhiteSpace(accountCode))
            {
                throw new EmptyArgumentException("accountCode");
            }
            Log.Debug($"Loading all indices for account '{accountCode}' on ledger '{ledgerCode}'.");

            // SingleOrDefault throws if the ledger and account code pair matches more than one
            // account.
            var account = DataContext.CoreAccounts.AsQueryable().SingleOrDefault(x => x.LedgerCode == ledgerCode && x.Code == accountCode);
            if (account == null)
            {
                var errorMessage = $"Unable to locate an account '{accountCode}' on ledger '{ledgerCode}'.";
                Log.Debug(errorMessage);
                throw new FrameworkException(errorMessage);
            }
            // get all indices for this account
            IQueryable<AccountIndex> accountIndices = DataContext.AccountIndices.AsQueryable().Where(x => x.LedgerCode == ledgerCode && x.AccountCode == accountCode);
            accountIndices = accountIndices.ApplyLoadOptions(LoadOptions.ViewOnly());
            // load indices titles
            var accountIndexList = ApplyJoins(accountIndices);

            Log.Debug($"{accountIndexList.Count} indices loaded.");
            return accountIndexList;
        }

        /// <summary>
        /// The argument checks run before the task starts. Because the method is async, their
        /// exceptions reach the caller when the returned task is awaited.
        /// </summary>
        public async Task<AccountIndex> Add(AccountIndex accountIndex)
        {
            if (accountIndex == null)
            {
                throw new ArgumentNullException("accountIndex");
            }
            if (string.IsNullOrWhiteSpace(accountIndex.LedgerCode))
            {
                throw new EmptyArgumentException("LedgerCode");
            }
            if (string.IsNullOrWhiteSpace(accountIndex.AccountCode))
            {
                throw new EmptyArgumentException("AccountCode");
            }

             return await Task.Run(() => {
                Log.Debug("Adding new account index");
                // find account
                var account = BusinessObject.Account(accountIndex.LedgerCode, accountIndex.AccountCode);
                // An account that exists but is in any state other than Clean is rejected with the
                // same message as a missing account.
                if (account == null || account.State != DataStates.Clean)
                {
                    throw new FrameworkException("Unable to find account associated with this index");
                }

                // create the new account index object
                var accountIndexItem = new PSFCI_AccountIndex();
                // Copies the values of the incoming AccountIndex onto the new business-object
                // item.
                PopulateNetDataItemProperties(accountIndexItem, accountIndex);

                // save the new account index
                account.AssocList(DataTypes.Index).Append(accountIndexItem);
                // The new item is saved only because it was appended to the account's index list,
                // since UpdateData is given the account, not the item.
                StatusUpdateResult result = BusinessObject.UpdateData(account);
                // The save result is checked here, before the item is converted and returned.
                EnsureBusinessObjectSuccess(result);

                // The return value is read back from the saved item rather than returning the
                // caller's object.
                return ConvertFromNetDataItem<AccountIndex>(accountIndexItem);
            });    
        }

        /// <summary>
        /// The index to change is located by Id inside the named account's index list. Ledger and
        /// account code must identify the owning account, not just any account.
        /// </summary>
        public async Task<AccountIndex> Update(AccountIndex accountIndex)
        {
            if (accountIndex == null)
            {
                throw new ArgumentNullException("accountIndex");
            }
            if (string.IsNullOrWhiteSpace(accountIndex.LedgerCode))
            {
                throw new EmptyArgumentException("LedgerCode");
            }
            if (string.IsNullOrWhiteSpace(accountIndex.AccountCode))
            {
                throw new EmptyArgumentException("AccountCode");
            }

            return await Task.Run(() => { 
                Log.Debug("Updating existing account index");
                // find account
                var account = BusinessObject.Account(accountIndex.LedgerCode, accountIndex.AccountCode);
                if (account == null || account.State != DataStates.Clean)
                {
                    throw new FrameworkException("Unable to find account associated with this index");
                }

                // find the account index
                var accountIndexNDI = account.AssocList(DataTypes.Index).FindItem(PSFCI_AccountIndex.FldId, accountIndex.Id);
                // A missing index or one not in Clean state is reported as not found. The message
                // shows IndexCode even though the search used Id.
                if (accountIndexNDI == null || accountIndexNDI.State != DataStates.Clean)
                {
                    var errorMessage = $"The account index '{accountIndex.IndexCode}' could not be found.";
                    Log.Debug(errorMessage);
                    throw new FrameworkException(errorMessage);
                }

                // update the account index
                PopulateNetDataItemProperties(accountIndexNDI, accountIndex);

                // save the updated account index
                StatusUpdateResult result = BusinessObject.UpdateData(account);
                // The changed item is persisted by saving its parent account, as in Add.
                EnsureBusinessObjectSuccess(result);
                
                return ConvertFromNetDataItem<AccountIndex>(accountIndexNDI);
            });
        }

        /// <summary>
        /// Unlike Add and Update this runs synchronously, and it returns nothing after the save.
        /// </summary>
        public void Delete(AccountIndex accountIndex)
        {
            if (accountIndex == null)
            {
                throw new ArgumentNullException("accountIndex");
            }
            if (string.IsNullOrWhiteSpace(accountIndex.LedgerCode))
            {
                throw new EmptyArgumentException("LedgerCode");
            }
            if (string.IsNullOrWhiteSpace(accountIndex.AccountCode))
            {
                throw new EmptyArgumentException("AccountCode");
            }

            Log.Debug("Deleting account index");
            // find account
            var account = BusinessObject.Account(accountIndex.LedgerCode, accountIndex.AccountCode);
            if (account == null || account.State != DataStates.Clean)
            {
                throw new FrameworkException("Unable to find account associated with this index");
            }

            // find the account index
            var accountIndexNDI = account.AssocList(DataTypes.Index).FindItem(PSFCI_AccountIndex.FldId, accountIndex.Id);
            // An Id that exists under a different account is not found here, because the search
            // covers only this account's index list.
            if (accountIndexNDI == null || accountIndexNDI.State != DataStates.Clean)
            {
                var errorMessage = $"The accountIndex'{accountIndex.IndexCode}' could not be found.";
                Log.Debug(errorMessage);
                throw new FrameworkException(errorMessage);
            }

            // delete the accountIndex
            accountIndexNDI.MarkDeleted();

            // save the deleted account index
            StatusUpdateResult result = BusinessObject.UpdateData(account);
            // MarkDeleted only flags the item, and the removal takes effect through this
            // UpdateData call on the account.
            EnsureBusinessObjectSuccess(result);
        }

        /// <summary>
        /// Gets index titles for indices
        /// </summary>
        private List<AccountIndex> ApplyJoins(IQueryable<AccountIndex> indices)
        {
            // The group join acts as a left join, so every account index is kept even with no
            // matching Index row. FirstOrDefault picks one row if several share a code. ToList
            // runs the query once here.
            var indexList = (from accountIndex in indices
                            join index in DataContext.Indices.AsQueryable() on accountIndex.IndexCode equals index.Code into indexGroup
                            select new { AccountIndex = accountIndex, Index = indexGroup.FirstOrDefault() }).ToList();
                            
            // Titles are set in memory on the loaded objects. For example, an account index whose
            // IndexCode matches no Index row keeps the Title it was loaded with.
            indexList.ForEach(x => { if (x.Index != null) { x.AccountIndex.Title = x.Index.Title; } });
            // Only the account indices are returned, and the joined Index rows are dropped.
            return indexList.Select(x => x.AccountIndex).ToList();
        }
    }
}
