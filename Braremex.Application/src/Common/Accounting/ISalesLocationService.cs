/*
 * Sales location contract covering full locations, lightweight generic headers and search results,
 * with add, update, delete by code and validation; a location is keyed by its string code.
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
    /// Contract of SalesLocationService: sales locations, read through the data context and written
    /// through the location business object.
    /// </summary>
    public interface ISalesLocationService : IBusinessObjectServiceBase
    {
        /// <summary>
        /// Looks up one contact record by the pair of a location code and a contact code.
        /// </summary>
        LocationContact LocationContact(string locationCode, string contactCode);
        /// <summary>
        /// Resolves a location code, returned as a plain string, from a ledger code and account
        /// code pair.
        /// </summary>
        string LocationFromAccount(string ledgerCode, string accountCode);
        List<SalesLocation> LoadAll();
        List<SalesLocation> LoadAll(LoadOptions options);
        List<GenericHeader> LoadHeaders();
        List<GenericHeader> LoadHeaders(LoadOptions options);
        SalesLocation Load(string code);
        Task<SalesLocation> Add(SalesLocation salesLocation);
        Task<SalesLocation> Update(SalesLocation salesLocation);
        void Delete(string code);
        Task<ValidationResult> Validate(SalesLocation salesLocation);
        List<GenericHeader> Search(SearchRequest request);
    }
}
