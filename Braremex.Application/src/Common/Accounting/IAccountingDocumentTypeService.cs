/*
 * Adds AccountingDocumentType records, keyed by code, to the members of IBaseDocumentTypeService.
 * It covers loading, header listing, search, and asynchronous add, update and validate. Delete and
 * the type checks come from the base contract.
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
    /// Contract of AccountingDocumentTypeService: the accounting document type service.
    /// </summary>
    public interface IAccountingDocumentTypeService : IBaseDocumentTypeService
    {
        /// <summary>
        /// Returns the currency rate tied to the document type named by its code.
        /// </summary>
        decimal DocumentTypeCurrencyRate(string documentTypeCode);
        List<AccountingDocumentType> LoadAll();
        List<AccountingDocumentType> LoadAll(LoadOptions options);
        List<GenericHeader> LoadHeaders();
        List<GenericHeader> LoadHeaders(LoadOptions options);
        AccountingDocumentType Load(string code);
        Task<AccountingDocumentType> Add(AccountingDocumentType documentType);
        Task<AccountingDocumentType> Update(AccountingDocumentType documentType);
        Task<ValidationResult> Validate(AccountingDocumentType documentType);
        List<GenericHeader> Search(SearchRequest request);
    }
}
