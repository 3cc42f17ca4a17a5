using System.Collections.Generic;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of StockTypeService: serves stock-type records: full entities with their comment
    /// attached, lightweight headers, and code lookups that go through the stock business object.
    /// </summary>
    public interface IStockTypeService : IBusinessObjectServiceBase
    {
        StockType Load(int id);
        StockType Load(string code);
        decimal ItemsPerBatch(string stockTypeCode);
        bool StockTypeExists(string stockTypeCode);
        string Unit(string stockTypeCode);
        List<StockType> LoadAll();
        List<StockType> LoadAll(LoadOptions options);
        List<StockTypeHeader> LoadHeaders();
        List<StockTypeHeader> LoadHeaders(LoadOptions options);
        List<StockTypeHeader> Search(SearchRequest request);
        void RemoveCatalogue(string stockTypeCode);
    }
}
