using System.Collections.Generic;
using Braremex.Domain.Accounting;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of LedgerUserfieldDefinitionService: service for the custom field definitions attached
    /// to a ledger.
    /// </summary>
    public interface ILedgerUserfieldDefinitionService : IBusinessObjectServiceBase
    {
        List<LedgerUserfieldDefinition> LoadAllForLedger(string ledgerCode);
    }
}
