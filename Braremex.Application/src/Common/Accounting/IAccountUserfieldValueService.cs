using System.Collections.Generic;
using System.Threading.Tasks;
using Braremex.Domain.Accounting;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of AccountUserfieldValueService: the business object returned by the
    /// BusinessObjectServiceFactory for the BO_Account business object with the appropriate delegates
    /// set up
    /// </summary>
    public interface IAccountUserfieldValueService : IBusinessObjectServiceBase
    {
        AccountUserfieldValue LoadSelfApprovalSetting();
        List<AccountUserfieldValue> LoadAllForAccount(int accountId);
        List<AccountUserfieldValue> LoadAllForAccount(string ledgerCode, string accountCode);
        void Clear(AccountUserfieldValue accountUserfieldValue);
        Task<AccountUserfieldValue> Update(AccountUserfieldValue accountUserfieldValue);
    }
}
