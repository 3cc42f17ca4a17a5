using System.Collections.Generic;
using Braremex.Application.Common.Accounting;
using MELRETIXNetObjects;
using Braremex.Common;
using Braremex.Domain.Accounting;
using Braremex.Domain.Exceptions;

namespace Braremex.Application.Services
{
    /// <summary>
    /// The business object returned by the BusinessObjectServiceFactory for the BO_Account business object with the appropriate delegates set up
    /// </summary>
	public class AccountTurnoverService : NetDataItemServiceBase<AccountTurnover, PSFCI_AccountTurnover.FieldIndices, IPSFBO_Accounts>, IAccountTurnoverService
    {

        public AccountTurnoverService(IPSFSession melretixNetSession, IPSFBO_Accounts businessObject)
            : base(melretixNetSession, businessObject)
        {
        }
	    /// <summary>
	    /// Log is an expression-bodied property, so each access calls Log.CreateFor again rather
	    /// than reusing one instance.
	    /// </summary>
	    protected override Log Log => Log.CreateFor<AccountTurnoverService>();



	    /// <summary>
		/// Loads all the account turnovers for an account. 
		/// </summary>
		/// <param name="accountId">The account id</param>
		/// <returns>Account turnovers (may be empty) if account found, otherwise throws an exception</returns>
		public List<AccountTurnover> LoadAllForAccount(int accountId)
		{
	        Log.Debug($"Loading all account turnovers for account with id:{accountId}");

            var accountNetDataItem = BusinessObject.Account(accountId);
            // A non-null item is not enough: the account also has to be in the odsOK state, and
            // any other state is treated the same as not found.
            if (accountNetDataItem == null || accountNetDataItem.State != DataStates.odsOK)
            {
                throw new FrameworkException($"Unable to find account with id:{accountId}");
            }

            // An account with no turnovers yields an empty list, not an exception; only a missing
            // account throws.
            var turnoverList = accountNetDataItem.AssocList(DataTypes.odtTurnovers);
            return ConvertFromNetDataList<AccountTurnover>(turnoverList);
        }

        /// <summary>
        /// Loads all the account turnovers for an account. 
        /// </summary>
        /// <param name="ledger">The account's ledger</param>
        /// <param name="account">The account's code</param>
        /// <returns>Account turnovers (may be empty) if account found, otherwise throws an exception</returns>
        public List<AccountTurnover> LoadAllForAccount(string ledger, string account)
	    {
	        // Whitespace-only codes are rejected up front, so the lookup is never asked for a
	        // blank ledger or account.
	        if (string.IsNullOrWhiteSpace(ledger))
	        {
	            throw new EmptyArgumentException(nameof(ledger));
	        }
	        if (string.IsNullOrWhiteSpace(account))
	        {
	            throw new EmptyArgumentException(nameof(account));
	        }

	        Log.Debug($"Loading all account turnovers for account {ledger}/{account}");
	        var accountNetDataItem = BusinessObject.Account(ledger, account);
	        // This uses the same found-and-odsOK rule as the id overload, so both overloads fail
	        // in the same way.
	        if (accountNetDataItem == null || accountNetDataItem.State != DataStates.odsOK)
	        {
	            throw new FrameworkException($"Unable to find account {ledger}/{account}");
	        }

	        var turnoverList = accountNetDataItem.AssocList(DataTypes.odtTurnovers);
	        return ConvertFromNetDataList<AccountTurnover>(turnoverList);
	    }
    }
}
