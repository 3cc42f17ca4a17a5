/*
 * Declares the payment term contract for an account. Terms are listed for one account, given by
 * numeric id or by ledger and account codes. Delete is synchronous, while Add, Update and Validate
 * are asynchronous. Validate yields a ValidationResult as a step separate from Add and Update.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Braremex.Domain;
using Braremex.Domain.Accounting;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of AccountPaymentTermService.
    /// </summary>
    public interface IAccountPaymentTermService : IBusinessObjectServiceBase
    {
        List<AccountPaymentTerm> LoadAllForAccount(int accountId);
        List<AccountPaymentTerm> LoadAllForAccount(string ledger, string account);
        void Delete(AccountPaymentTerm paymentTerm);
        Task<AccountPaymentTerm> Add(AccountPaymentTerm paymentTerm);
        Task<AccountPaymentTerm> Update(AccountPaymentTerm paymentTerm);
        Task<ValidationResult> Validate(AccountPaymentTerm paymentTerm);
    }
}
