/*
 * Covers purchase locations keyed by code, which can be loaded, listed, searched, added, updated,
 * validated and deleted. Lookups find a contact within a location and the location linked to a
 * ledger and account pair. Locations can also be listed with progression data.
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
    /// Contract of PurchaseLocationService.
    /// </summary>
    public interface IPurchaseLocationService : IBusinessObjectServiceBase
    {
        LocationContact LocationContact(string locationCode, string contactCode);
        string LocationFromAccount(string ledgerCode, string accountCode);
        List<PurchaseLocation> LoadAll();
        List<PurchaseLocation> LoadAll(LoadOptions options);
        /// <summary>
        /// The string overload selects by document type; the other overload takes
        /// ProgressionLoadOptions.
        /// </summary>
        List<PurchaseLocation> LoadAllWithProgression(string documentType);
        List<PurchaseLocation> LoadAllWithProgression(ProgressionLoadOptions options);
        List<GenericHeader> LoadHeaders();
        List<GenericHeader> LoadHeaders(LoadOptions options);
        PurchaseLocation Load(string code);
        Task<PurchaseLocation> Add(PurchaseLocation salesLocation);
        Task<PurchaseLocation> Update(PurchaseLocation salesLocation);
        void Delete(string code);
        Task<ValidationResult> Validate(PurchaseLocation purchaseLocation);
        List<GenericHeader> Search(SearchRequest request);
    }
}
