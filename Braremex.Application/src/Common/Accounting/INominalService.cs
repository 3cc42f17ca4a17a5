/*
 * Covers nominals with loading, listing, search, asynchronous add, update and validate, and delete
 * by code. It also answers many single-value questions about a nominal, such as title, ledger,
 * currency, detail status, tax and inter-company settings. Most lookups are keyed by nominal code,
 * some by numeric nominal id, and several by nominal code plus account code. Access checks take
 * request objects and return NominalAccess or NominalAccountAccess values.
 */
using System;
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
    /// Contract of NominalService: implements the 'NominalService' business object service: reads go
    /// through the data context, restricted to the session company and the user's roles; writes go
    /// through the nominal business object.
    /// </summary>
    public interface INominalService : IBusinessObjectServiceBase
    {
        string AccountNominal(string accountCode);
        /// <summary>
        /// The three balance members share one BalanceCalculationRequest type and differ in the
        /// figure they compute: plain, currency or user value.
        /// </summary>
        decimal CalculateBalance(BalanceCalculationRequest request);
        decimal CalculateCurrencyBalance(BalanceCalculationRequest request);
        decimal CalculateUserValueBalance(BalanceCalculationRequest request);
        NominalAccess CheckNominalAccess(NominalAccessCheckRequest request);
        NominalAccountAccess CheckNominalAccountAccess(NominalAccountAccessCheckRequest request);
        /// <summary>
        /// Checks the tax nominal and tax account against the document date.
        /// </summary>
        bool CheckTaxDate(string taxNominalCode, string taxAccountCode, DateTime documentDate);
        string CompanyFromNominalId(int nominalId);
        bool CouldBeUsedAsCrossReference(string nominalCode, string accountCode);
        decimal NominalCurrencyRate(string nominalCode);
        string CurrencyCode(string nominalCode);
        string CurrencyCode(string nominalCode, string accountCode);
        /// <summary>
        /// The default tax nominal depends on the document date passed in.
        /// </summary>
        string DefaultTaxNominal(DateTime documentDate);
        string DetailStatus(string nominalCode);
        string DetailStatus(string nominalCode, string accountCode);
        string FirstOfType(LedgerType ledgerType);
        /// <summary>
        /// Id and NominalCode convert between a nominal code and its numeric id. Ledger accepts
        /// either key.
        /// </summary>
        int Id(string nominalCode);
        bool IsInterCompany(string nominalCode);
        bool IsNominalInUse(string nominalCode);
        bool IsTaxNominal(string nominalCode);
        /// <summary>
        /// Returns an IsRequired value rather than a bool.
        /// </summary>
        IsRequired IsUserValueRequired(string nominalCode);
        string Ledger(int nominalId);
        string Ledger(string nominalCode);
        string NominalCode(int nominalId);
        NominalInterCompanySettings NominalInterCompanySettings(string nominalCode);
        string NominalTitle(string nominalCode);
        List<Nominal> LoadAll();
        List<Nominal> LoadAll(LoadOptions options);
        List<NominalHeader> LoadHeaders();
        List<NominalHeader> LoadHeaders(LoadOptions options);
        Nominal Load(int nominalId);
        Nominal Load(string nominalCode);
        Task<Nominal> Add(Nominal nominal);
        Task<Nominal> Update(Nominal nominal);
        Task<ValidationResult> Validate(Nominal nominal);
        List<NominalHeader> Search(SearchRequest request);
        void Delete(string nominalCode);
    }
}
