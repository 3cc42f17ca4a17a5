/*
 * Declares the company database context as 63 sets, of which 7 are IDatabaseSet and take adds and
 * removes; all others can only be queried. Changes made through those 7 sets stay pending until
 * SaveChanges. Callers query a set directly, as StockItemNominalAccounts does with
 * StockNominalSplits, Nominals and CoreAccounts.
 */
using Braremex.Domain;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Common
{
    /// <summary>
    /// The company database: one set per mapped table, and SaveChanges for the editable ones.
    /// </summary>
    public interface IStandardDataContext : System.IDisposable
    {
        IReadOnlyDatabaseSet<Ledger> Ledgers { get; }
        /// <summary>
        /// Read by id for the account title of a stock item's default account.
        /// </summary>
        IReadOnlyDatabaseSet<CoreAccount> CoreAccounts { get; }
        IReadOnlyDatabaseSet<NameAccount> NameAccounts { get; }
        IReadOnlyDatabaseSet<TaxAccount> TaxAccounts { get; }
        IReadOnlyDatabaseSet<NameBankInfo> NameBankInfo { get; }
        IReadOnlyDatabaseSet<SubContractAccount> SubContractAccounts { get; }
        /// <summary>
        /// Read by id for the nominal title of a stock item's default nominal.
        /// </summary>
        IReadOnlyDatabaseSet<Nominal> Nominals { get; }
        IReadOnlyDatabaseSet<NominalSplit> NominalSplits { get; }
        IReadOnlyDatabaseSet<Comment> Comments { get; }
        IReadOnlyDatabaseSet<Commitment> Commitments { get; }
        IReadOnlyDatabaseSet<KeyList> KeyLists { get; }
        IReadOnlyDatabaseSet<KeyListKey> KeyListKeys { get; }
        IReadOnlyDatabaseSet<DatabaseSetting> DatabaseSettings { get; }
        IReadOnlyDatabaseSet<Index> Indices { get; }
        IReadOnlyDatabaseSet<IndexValue> IndexValues { get; }
        IReadOnlyDatabaseSet<AccountIndex> AccountIndices { get; }
        IReadOnlyDatabaseSet<AccountingDocument> AccountingDocuments { get; }
        /// <summary>
        /// Each line carries its DocumentId, NominalCode and ReferenceNumber; purchasing links
        /// reach a line through its ReferenceNumber.
        /// </summary>
        IReadOnlyDatabaseSet<AccountingDetailLine> AccountingDetailLines { get; }
        IReadOnlyDatabaseSet<AccountingDetailAnalysisValue> AccountingDetailAnalysisValues { get; }
        IReadOnlyDatabaseSet<PurchasingDocument> PurchasingDocuments { get; }
        /// <summary>
        /// Lines of a purchasing document, by DocumentId; their ReferenceNumber is the source side
        /// of PurchasingDetailLinks.
        /// </summary>
        IReadOnlyDatabaseSet<PurchasingDetailLine> PurchasingDetailLines { get; }
        IReadOnlyDatabaseSet<PurchasingDetailAnalysisValue> PurchasingDetailAnalysisValues { get; }
        /// <summary>
        /// Editable: a link pairs a source purchasing line reference with a target reference, which
        /// is looked up among accounting detail lines to find an invoice's accounting document.
        /// </summary>
        IDatabaseSet<PurchasingDetailLink> PurchasingDetailLinks { get; }
        IReadOnlyDatabaseSet<SalesDocument> SalesDocuments { get; }
        IReadOnlyDatabaseSet<SalesDetailLine> SalesDetailLines { get; }
        IDatabaseSet<SalesDetailLink> SalesDetailLinks { get; }
        IReadOnlyDatabaseSet<AccountingDocumentType> AccountingDocumentTypes { get; }
        IReadOnlyDatabaseSet<DistributionDocumentType> DistributionDocumentTypes { get; }
        IReadOnlyDatabaseSet<Currency> Currencies { get; }
        IReadOnlyDatabaseSet<CurrencyRate> CurrencyRates { get; }
        IReadOnlyDatabaseSet<Period> Periods { get; }
        IReadOnlyDatabaseSet<AccountPaymentTerm> AccountPaymentTerms { get; }
        IReadOnlyDatabaseSet<AccountUserfieldValue> AccountUserfieldValues { get; }
        IReadOnlyDatabaseSet<LedgerUserfieldDefinition> LedgerUserfieldDefinitions { get; }
        IReadOnlyDatabaseSet<UserfieldDefinition> UserfieldDefinitions { get; }
        IReadOnlyDatabaseSet<BankAccount> BankAccounts { get; }
        IReadOnlyDatabaseSet<BudgetProfile> BudgetProfiles { get; }
        IReadOnlyDatabaseSet<Budget> Budgets { get; }
        IReadOnlyDatabaseSet<DocumentSecurity> DocumentSecurity { get; }
        IReadOnlyDatabaseSet<DocumentStatus> DocumentStatuses { get; }
        IReadOnlyDatabaseSet<DocumentTypeRange> DocumentTypeRanges { get; }
        IReadOnlyDatabaseSet<InterimDocument> InterimDocuments { get; }
        IReadOnlyDatabaseSet<InterimDocumentDetail> InterimDocumentDetails { get; }
        IReadOnlyDatabaseSet<NominalIndex> NominalIndices { get; }
        IReadOnlyDatabaseSet<SalesLocation> SalesLocations { get; }
        IReadOnlyDatabaseSet<PurchaseLocation> PurchaseLocations { get; }
        IReadOnlyDatabaseSet<NominalAnalysis> NominalAnalysis { get; }
        IReadOnlyDatabaseSet<RecurringDocument> RecurringDocuments { get; }
        IReadOnlyDatabaseSet<SalesStockItem> SalesStockItems { get; }
        IReadOnlyDatabaseSet<PurchaseStockItem> PurchaseStockItems { get; }
        IReadOnlyDatabaseSet<StockType> StockTypes { get; }
        IReadOnlyDatabaseSet<UserfieldSet> UserfieldSets { get; }
        IReadOnlyDatabaseSet<UserfieldSetEntry> UserfieldSetEntries { get; }
        IReadOnlyDatabaseSet<Company> Companies { get; }
        /// <summary>
        /// Editable, as is the next set, so settings can be stored and written by SaveChanges.
        /// </summary>
        IDatabaseSet<UserModuleSetting> UserModuleSettings { get; }
        IDatabaseSet<ModuleSetting> ModuleSettings { get; }
        IReadOnlyDatabaseSet<DocumentRole> DocumentRoles { get; }
        IReadOnlyDatabaseSet<DocumentStatusRole> DocumentStatusRoles { get; }
        /// <summary>
        /// Editable, as are the event sets below; rows added here are written by the next
        /// SaveChanges.
        /// </summary>
        IDatabaseSet<Attachment> Attachments { get; }
        IDatabaseSet<PurchasingEvent> PurchasingEvents { get; }
        IReadOnlyDatabaseSet<UserGroupRole> UserGroupRoles { get; }
        IDatabaseSet<FrameworkEvent> FrameworkEvents { get; }
        /// <summary>
        /// Filtered by company, stock type and item code and ordered by Rate to pick an item's
        /// default nominal and account.
        /// </summary>
        IReadOnlyDatabaseSet<StockNominalSplit> StockNominalSplits { get; }

        /// <summary>
        /// Call it after Add or Remove on the editable sets; until then nothing is written.
        /// </summary>
        int SaveChanges();
    }
}
