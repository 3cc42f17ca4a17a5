/*
 * Covers ledgers, each addressed either by code or by numeric id. It offers usage checks, title
 * and type lookups, full and header listings, search, asynchronous add, update and validate, and
 * delete by code.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of LedgerService: implements the 'LedgerService' business object service.
    /// </summary>
    public interface ILedgerService : IBusinessObjectServiceBase
    {
        IsInUse CheckLedger(string ledgerCode);
        IsInUse CheckLedger(int ledgerId);
        Ledger Load(string code);
        Ledger Load(int id);
        string LedgerTitle(string ledgerCode);
        Braremex.Domain.Common.LedgerType LedgerType(string ledgerCode);
        /// <summary>
        /// Reverses the code-based lookups by turning a numeric ledger id back into its ledger
        /// code.
        /// </summary>
        string Code(int id);
        List<Ledger> LoadAll();
        List<Ledger> LoadAll(LoadOptions options);
        List<GenericHeader> LoadHeaders();
        List<GenericHeader> LoadHeaders(LoadOptions options);
        Task<Ledger> Add(Ledger ledger);
        Task<Ledger> Update(Ledger ledger);
        Task<ValidationResult> Validate(Ledger ledger);
        List<GenericHeader> Search(SearchRequest request);
        void Delete(string code);
    }
}
