/*
 * Covers the values inside an index. Each value is keyed by an index code plus a value code, so
 * loading or deleting one needs both. Header listing and search return IndexValueHeader rows, and
 * Add, Update and Validate are asynchronous.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of IndexValueService.
    /// </summary>
    public interface IIndexValueService : IBusinessObjectServiceBase
    {
        /// <summary>
        /// Loads every value of the single index named by indexCode.
        /// </summary>
        List<IndexValue> LoadAll(string indexCode);
        IndexValue Load(string indexCode, string valueCode);
        void Delete(string indexCode, string valueCode);
        List<IndexValueHeader> LoadHeaders();
        List<IndexValueHeader> LoadHeaders(LoadOptions options);
        List<IndexValueHeader> Search(SearchRequest request);
        Task<IndexValue> Add(IndexValue indexValue);
        Task<IndexValue> Update(IndexValue indexValue);
        Task<ValidationResult> Validate(IndexValue indexValue);
    }
}
