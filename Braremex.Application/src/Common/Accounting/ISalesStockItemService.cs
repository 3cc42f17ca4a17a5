/*
 * Read contract for sales stock items, each addressed by a stock type code plus an item code,
 * offering loads, headers, search and per-item lookups of batch size, unit and default nominal
 * account; it declares no add, update or delete.
 */
using System.Collections.Generic;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of SalesStockItemService.
    /// </summary>
    public interface ISalesStockItemService : IBusinessObjectServiceBase
    {
        SalesStockItem Load(string stockTypeCode, string stockItemCode);
        bool StockItemExists(string stockTypeCode, string stockItemCode);
        /// <summary>
        /// Picks an item code for a stock type, and the second overload also takes a ledger and
        /// account code.
        /// </summary>
        string StockItemFromType(string stockTypeCode);
        string StockItemFromType(string stockTypeCode, string ledgerCode, string accountCode);
        decimal ItemsPerBatch(string stockTypeCode, string stockItemCode);
        string Unit(string stockTypeCode, string stockItemCode);
        List<SalesStockItem> LoadAll();
        List<SalesStockItem> LoadAll(LoadOptions options);
        List<StockItemHeader> LoadHeaders();
        List<StockItemHeader> LoadHeaders(LoadOptions options);
        List<StockItemHeader> Search(SearchRequest request);
        StockItemNominalAccount LoadDefaultStockItemNominalAccount(string stockTypeCode, string stockItemCode);
    }
}
