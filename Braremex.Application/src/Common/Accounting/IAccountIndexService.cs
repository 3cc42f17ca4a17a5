/*
 * Declares the account index contract: index rows are read synchronously for one account, given
 * either by numeric id or by ledger and account codes, while Add and Update are asynchronous and
 * Delete is not.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Braremex.Domain.Accounting;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of AccountIndexService.
    /// </summary>
    public interface IAccountIndexService : IBusinessObjectServiceBase
    {
        List<AccountIndex> LoadAllForAccount(int accountId);
        List<AccountIndex> LoadAllForAccount(string ledgerCode, string accountCode);
        void Delete(AccountIndex accountIndex);
        Task<AccountIndex> Add(AccountIndex accountIndex);
        Task<AccountIndex> Update(AccountIndex accountIndex);
    }
}
