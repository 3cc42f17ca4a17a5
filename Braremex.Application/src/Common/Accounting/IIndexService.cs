/*
 * Covers analysis index records keyed by a code: they are loaded, added, updated, validated and
 * deleted. Value checks take an index name together with a value.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Braremex.Domain;
using Braremex.Domain.Accounting;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of IndexService: service for analysis indices.
    /// </summary>
    public interface IIndexService : IBusinessObjectServiceBase
    {
        /// <summary>
        /// These three members take the index name, and the last two also take a value within that
        /// index.
        /// </summary>
        bool IsClosedSet(string indexName);
        bool ValidateIndexValue(string indexName, string value);
        string ValueTitle(string indexName, string value);
        List<Index> LoadAll();
        List<Index> LoadAll(LoadOptions options);
        Index Load(string code);
        Task<Index> Add(Index index);
        Task<Index> Update(Index index);
        Task<ValidationResult> Validate(Index index);
        void Delete(string code);
    }
}
