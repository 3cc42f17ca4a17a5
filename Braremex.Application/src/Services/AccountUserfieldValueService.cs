using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Braremex.Application.Common.Accounting;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Accounting;
using Braremex.Common;
using Braremex.Data.Common;
using MELRETIXNetObjects;

namespace Braremex.Application.Services
{
    /// <summary>
    /// The business object returned by the BusinessObjectServiceFactory for the BO_Account business object with the appropriate delegates set up
    /// </summary>
	public class AccountUserfieldValueService : NetDataItemServiceBase<AccountUserfieldValue, PSFCI_AccountUFValue.FieldIndices, IPSFBO_Accounts>, IAccountUserfieldValueService
    {
        public AccountUserfieldValueService(IPSFSession melretixNetSession, IPSFBO_Accounts businessObject, IStandardDataContext dataContext)
            : base(melretixNetSession, businessObject, dataContext)
        {
        }
	    protected override Log Log => Log.CreateFor<AccountUserfieldValueService>();
        
		/// <summary>
		/// Loads all the userfields for an account
		/// </summary>
		/// <param name="accountId">The account's ID</param>
		/// <returns>List of all account userfield values</returns>
		/// <exception cref="FrameworkException">The account could not be found</exception>
		public List<AccountUserfieldValue> LoadAllForAccount(int accountId)
        {
			Log.Debug($"Loading all userfield values for account with ID '{accountId}'...");

			// SingleOrDefault throws if more than one account shares the id; a missing account is
			// logged and turned into a FrameworkException.
			var account = DataContext.CoreAccounts.AsQueryable().SingleOrDefault(x => x.Id == accountId);
			if (account == null)
			{
				var message = $"The account with ID '{accountId}' could not be found.";
				Log.Debug(message);
				throw new FrameworkException(message);
			}

			// The ledger id taken from the account decides which userfield definitions are
			// included.
			var accountUserfieldValues = RetrieveUserfieldValues(accountId, account.LedgerId).ToList();

		    Log.Debug($"{accountUserfieldValues.Count} userfield values loaded for account with ID '{accountId}'.");
		    return accountUserfieldValues;
		}

        /// <summary>
		/// Loads all the userfields for an account
		/// </summary>
		/// <param name="ledgerCode">The ledger code of the account</param>
        /// <param name="accountCode">The account code</param>
		/// <returns>List of all account userfield values</returns>
		/// <exception cref="FrameworkException">The account could not be found</exception>
		public List<AccountUserfieldValue> LoadAllForAccount(string ledgerCode, string accountCode)
        {
            if (string.IsNullOrWhiteSpace(ledgerCode))
            {
                throw new EmptyArgumentException(nameof(ledgerCode));
            }
            if (string.IsNullOrWhiteSpace(accountCode))
            {
                throw new EmptyArgumentException(nameof(accountCode));
            }

            Log.Debug($"Loading all userfield values for account {ledgerCode}/{accountCode}...");

			// The account is matched on both ledger code and account code; if more than one
			// account matches, SingleOrDefault throws instead of picking one.
			var account = DataContext.CoreAccounts.AsQueryable().SingleOrDefault(x => x.LedgerCode == ledgerCode && x.Code == accountCode);
			if (account == null)
			{
				var message = $"The account {ledgerCode}/{accountCode} could not be found.";
				Log.Debug(message);
				throw new FrameworkException(message);
			}

			var accountUserfieldValues = RetrieveUserfieldValues(account.Id, account.LedgerId).ToList();
		    Log.Debug($"{accountUserfieldValues.Count} userfield values loaded for account {ledgerCode}/{accountCode}.");
		    return accountUserfieldValues;
        }

        /// <summary>
        /// Updates an account userfield value using the <paramref name="accountUserfieldValue" />.
        /// </summary>
        /// <param name="accountUserfieldValue">The account userfield value information that will be saved.</param>
        /// <returns>The updated <see cref="AccountUserfieldValue" />.</returns>
        /// <exception cref="FrameworkException">The account userfield value could not be found.</exception>
        public async Task<AccountUserfieldValue> Update(AccountUserfieldValue accountUserfieldValue)
        {
            if (accountUserfieldValue == null)
            {
                throw new ArgumentNullException(nameof(accountUserfieldValue));
            }
            // The BusinessObject calls are blocking, so they run on a thread-pool task and the
            // caller's await is not held up.
            return await Task.Run(() =>
            {
                Log.Debug("Updating existing account userfield value");

                var accountNetDataItem = BusinessObject.Account(accountUserfieldValue.AccountId);
                if (accountNetDataItem == null || accountNetDataItem.State != DataStates.odsOK)
                {
                    throw new FrameworkException("Unable to find account associated with this userfield value");
                }

                // Find the associated userfield
                var netDataItem = accountNetDataItem.AssocList(DataTypes.odtUFValues).FindItem((short)PSFCI_AccountUFValue.FieldIndices.eUFVUserFieldId, accountUserfieldValue.UserFieldId);
                // A value that exists but is not in the odsOK state is treated as not found.
                if (netDataItem == null || netDataItem.State != DataStates.odsOK)
                {
                    string message = "The account userfield '" + accountUserfieldValue.Description + "' could not be found.";
                    Log.Debug(message);
                    throw new FrameworkException(message);
                }

                PopulateNetDataItemProperties(netDataItem, accountUserfieldValue);

                // Update the item
                var result = BusinessObject.UpdateData(accountNetDataItem);
                EnsureBusinessObjectSuccess(result);

                // Convert the item to a generic and return it
                return ConvertFromNetDataItem<AccountUserfieldValue>(netDataItem);
            });
        }

	    /// <summary>
	    /// Clears an account userfield value. Used for account userfield values which are missing on some/all accounts.
	    /// </summary>
	    /// <param name="accountUserfieldValue">The account userfield value information that will be cleared</param>
	    /// <exception cref="FrameworkException">The account userfield value could not be found.</exception>
	    public void Clear(AccountUserfieldValue accountUserfieldValue)
	    {
	        if (accountUserfieldValue == null)
	        {
	            throw new ArgumentNullException(nameof(accountUserfieldValue));
	        }

		    Log.Debug("Clearing account userfield value");

		    var accountNetDataItem = BusinessObject.Account(accountUserfieldValue.AccountId);
		    if (accountNetDataItem == null || accountNetDataItem.State != DataStates.odsOK)
		    {
			    throw new FrameworkException("Unable to find account associated with this userfield value");
		    }

		    // Find the associated userfield
		    var netDataItem = accountNetDataItem.AssocList(DataTypes.odtUFValues).FindItem((short)PSFCI_AccountUFValue.FieldIndices.eUFVUserFieldId, accountUserfieldValue.UserFieldId);
		    if (netDataItem == null || netDataItem.State != DataStates.odsOK)
		    {
		        string message = "The account userfield '" + accountUserfieldValue.Description + "' could not be found.";
		        Log.Debug(message);
		        throw new FrameworkException(message);
		    }

		    // Clearing stores an empty string in the data field and leaves the userfield row in
		    // place rather than removing it.
		    netDataItem.SetValue((short)PSFCI_AccountUFValue.FieldIndices.eUFVData, string.Empty);

	        // Update the item
	        var result = BusinessObject.UpdateData(accountNetDataItem);
	        EnsureBusinessObjectSuccess(result);
	    }

        private IQueryable<AccountUserfieldValue> RetrieveUserfieldValues(int accountId, int ledgerId)
        {
            // Only userfields linked to this account's ledger are returned, so fields defined
            // elsewhere never appear even if a stored value exists for them.
            var ledgerUfDefinitions = DataContext.LedgerUserfieldDefinitions.AsQueryable().Where(x => x.LedgerId == ledgerId).ToList();
            var accountUserfieldValues = DataContext.AccountUserfieldValues.AsQueryable().Where(x => x.AccountId == accountId).ToList();
            // This projection is deferred and runs over the list already loaded, so Contains below
            // receives in-memory ids for the next query.
            var userfieldIds = ledgerUfDefinitions.Select(x => x.UserFieldId);
            var userfieldDefinitions = DataContext.UserfieldDefinitions.AsQueryable().Where(x => userfieldIds.Contains(x.Id)).ToList();

            var userfieldValues = new List<AccountUserfieldValue>();
            foreach (var userfieldDefinition in userfieldDefinitions)
            {
                // Single throws if the ledger has two links to the same userfield, which makes
                // duplicate links a hard failure rather than a silent choice.
                var ledgerLink = ledgerUfDefinitions.Single(x => x.UserFieldId == userfieldDefinition.Id);

                // SingleOrDefault throws if the account holds two stored values for one userfield;
                // zero values is allowed and handled below.
                var userfieldValue = accountUserfieldValues.SingleOrDefault(x => x.UserFieldId == userfieldDefinition.Id);
                if (userfieldValue == null)
                {
                    // A missing stored value becomes a new unsaved placeholder carrying only the
                    // account and userfield ids, so every ledger field appears in the result
                    // whether or not it was ever set.
                    userfieldValue = new AccountUserfieldValue() { AccountId = accountId, UserFieldId = userfieldDefinition.Id };
                }

                // Definition metadata is copied onto every item, including stored values loaded
                // from the context, and it overwrites whatever those objects held.
                userfieldValue.Description = userfieldDefinition.Description;
                userfieldValue.Title = userfieldDefinition.Title;
                userfieldValue.Type = (int)userfieldDefinition.DataType;
                userfieldValue.UserFieldLedgerId = userfieldDefinition.LedgerId;
                userfieldValue.Keylist = userfieldDefinition.KeyListCode;
                // Whether a field is mandatory comes from the ledger link, not from the userfield
                // definition itself.
                userfieldValue.Mandatory = ledgerLink.IsMandatory;
                userfieldValue.LedgerId = ledgerId;
                userfieldValues.Add(userfieldValue);
            }

            // The result is an in-memory list wrapped as IQueryable, so further query operators
            // run locally rather than against the database.
            return userfieldValues.AsQueryable();
        }

        /// <summary>
        /// Loads the account userfield setting that denotes whether an approver can approve their own accounts (on the account payment range record in ParU).
        /// </summary>
        /// <returns>Account userfield value if found, otherwise null</returns>
        public AccountUserfieldValue LoadSelfApprovalSetting()
    	{
    		// If no such account exists, accountId is null and the value query below finds
    		// nothing, so the method returns null instead of throwing.
    		var accountId = DataContext.CoreAccounts.AsQueryable()
    			.Where(x => x.LedgerCode == "parameters" && x.Code == "wfselfappr")
    			.SingleOrDefault()?.Id;
    		// Two matching titles in the definitions make SingleOrDefault throw, so only one of
    		// these titles may exist.
    		var userfieldId = DataContext.UserfieldDefinitions.AsQueryable()
    			.Where(x => x.Title == "Element Text" || x.Title == "Parameter Text")
    			.SingleOrDefault()?.Id;
    		return DataContext.AccountUserfieldValues.AsQueryable()
    			.Where(x => x.AccountId == accountId && userfieldId == x.UserFieldId)
    			.SingleOrDefault();
    	}
	}
}
