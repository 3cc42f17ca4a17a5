using System.Collections.Generic;
using Braremex.Domain.Accounting;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of AccountTurnoverService: the business object returned by the
    /// BusinessObjectServiceFactory for the BO_Account business object with the appropriate delegates
    /// set up
    /// </summary>
    public interface IAccountTurnoverService : IBusinessObjectServiceBase
    {
        List<AccountTurnover> LoadAllForAccount(int accountId);
        List<AccountTurnover> LoadAllForAccount(string ledger, string account);
    }
}
