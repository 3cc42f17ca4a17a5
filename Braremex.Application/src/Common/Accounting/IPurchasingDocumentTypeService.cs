/*
 * Adds purchasing document type records, keyed by code, to the members of
 * IBaseDocumentTypeService. It covers loading, header listing, search, and asynchronous add,
 * update and validate. The records are typed as DistributionDocumentType.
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
    /// Contract of PurchasingDocumentTypeService.
    /// </summary>
    public interface IPurchasingDocumentTypeService : IBaseDocumentTypeService
    {
        List<DistributionDocumentType> LoadAll();
        List<DistributionDocumentType> LoadAll(LoadOptions options);
        List<GenericHeader> LoadHeaders();
        List<GenericHeader> LoadHeaders(LoadOptions options);
        DistributionDocumentType Load(string code);
        Task<DistributionDocumentType> Add(DistributionDocumentType documentType);
        Task<DistributionDocumentType> Update(DistributionDocumentType documentType);
        Task<ValidationResult> Validate(DistributionDocumentType documentType);
        List<GenericHeader> Search(SearchRequest request);
    }
}
