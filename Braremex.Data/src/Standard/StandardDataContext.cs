/*
 * Exposes the standard accounting tables through Entity Framework 6 as typed set wrappers, and
 * builds the EF model from whatever entity configuration types the injected mapping collection
 * reports. Each table property returns a fresh read-only or writable wrapper bound to this
 * context. When EF first builds the model, it calls OnModelCreating, which asks the collection for
 * its configuration types. That call locks the collection against further Add calls, so all
 * mappings must be registered before the context is first used. The DbConfigurationType attribute
 * makes EF load StandardDataContextConfiguration for this context type.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Configuration;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard
{
  /// <summary>
  /// StandardDataContext is the Entity Framework object context class
  /// for mapping ONLY the standard library tables. Extensions
  /// requiring access to custom tables should override this class or
  /// have their own data context classes and reuse the mappings from
  /// StandardDataMappingCollection.GetEntityConfigurationsTypes() if needed.
  /// </summary>
  [DbConfigurationType(typeof(StandardDataContextConfiguration))]
  public class StandardDataContext : DataContextBase, IStandardDataContext
  {
    /// <summary>
    /// Read only in OnModelCreating, which is where the EF model gets its table and column mappings
    /// from.
    /// </summary>
    private readonly IStandardDataMappingCollection _dataMappingCollection;

    public StandardDataContext(string connectionString, IStandardDataMappingCollection dataMappingCollection)
      : base(connectionString)
    {
      // Failing here keeps a null collection from surfacing later as a NullReferenceException
      // inside OnModelCreating, which EF runs lazily on first use of the context.
      _dataMappingCollection = dataMappingCollection ?? throw new ArgumentNullException("dataMappingCollection");

      // Generated SQL and EF diagnostics are echoed to the console only under an attached
      // debugger; without one, Database.Log stays unset and nothing is written.
      if(System.Diagnostics.Debugger.IsAttached)
        Database.Log = Console.Write;

      // Prevent EntityFramework from trying to validate/create the database tables
      // on the behalf of XFw.  Validation should really be done prior to the DataContext being built.
      System.Data.Entity.Database.SetInitializer<StandardDataContext>(null);
    }

    /// <summary>
    /// Each read builds a new Log instance for this context type rather than returning a cached
    /// one.
    /// </summary>
    protected override Log Log
    {
      get { return Log.CreateFor<StandardDataContext>(); }
    }

    /// <summary>
    /// Table properties like this one build a new wrapper on every read, so keeping the returned
    /// set saves nothing over reading the property again. Properties typed IReadOnlyDatabaseSet
    /// give callers only the read-only interface, while those typed IDatabaseSet give the writable
    /// one.
    /// </summary>
    public IReadOnlyDatabaseSet<Ledger> Ledgers
    {
      get { return new ReadOnlyDatabaseSet<Ledger>(this); }
    }

    public IReadOnlyDatabaseSet<CoreAccount> CoreAccounts
    {
      get { return new ReadOnlyDatabaseSet<CoreAccount>(this); }
    }
    public IReadOnlyDatabaseSet<NameAccount> NameAccounts
    {
      get { return new ReadOnlyDatabaseSet<NameAccount>(this); }
    }
    public IReadOnlyDatabaseSet<TaxAccount> TaxAccounts
    {
      get { return new ReadOnlyDatabaseSet<TaxAccount>(this); }
    }
    public IReadOnlyDatabaseSet<NameBankInfo> NameBankInfo
    {
      get { return new ReadOnlyDatabaseSet<NameBankInfo>(this); }
    }
    public IReadOnlyDatabaseSet<SubContractAccount> SubContractAccounts
    {
      get { return new ReadOnlyDatabaseSet<SubContractAccount>(this); }
    }
    public IReadOnlyDatabaseSet<Nominal> Nominals
    {
      get { return new ReadOnlyDatabaseSet<Nominal>(this); }
    }
    public IReadOnlyDatabaseSet<NominalSplit> NominalSplits
    {
      get { return new ReadOnlyDatabaseSet<NominalSplit>(this); }
    }
    public IReadOnlyDatabaseSet<Comment> Comments
    {
      get { return new ReadOnlyDatabaseSet<Comment>(this); }
    }
    public IReadOnlyDatabaseSet<Commitment> Commitments
    {
      get { return new ReadOnlyDatabaseSet<Commitment>(this); }
    }
    public IReadOnlyDatabaseSet<KeyList> KeyLists
    {
      get { return new ReadOnlyDatabaseSet<KeyList>(this); }
    }
    public IReadOnlyDatabaseSet<KeyListKey> KeyListKeys
    {
      get { return new ReadOnlyDatabaseSet<KeyListKey>(this); }
    }
    public IReadOnlyDatabaseSet<DatabaseSetting> DatabaseSettings
    {
      get { return new ReadOnlyDatabaseSet<DatabaseSetting>(this); }
    }
    public IReadOnlyDatabaseSet<Index> Indices
    {
      get { return new ReadOnlyDatabaseSet<Index>(this); }
    }
    public IReadOnlyDatabaseSet<IndexValue> IndexValues
    {
      get { return new ReadOnlyDatabaseSet<IndexValue>(this); }
    }
    public IReadOnlyDatabaseSet<AccountIndex> AccountIndices
    {
      get { return new ReadOnlyDatabaseSet<AccountIndex>(this); }
    }
    public IReadOnlyDatabaseSet<AccountingDocument> AccountingDocuments
    {
      get { return new ReadOnlyDatabaseSet<AccountingDocument>(this); }
    }
    public IReadOnlyDatabaseSet<AccountingDetailLine> AccountingDetailLines
    {
      get { return new ReadOnlyDatabaseSet<AccountingDetailLine>(this); }
    }
    public IReadOnlyDatabaseSet<AccountingDetailAnalysisValue> AccountingDetailAnalysisValues
    {
      get { return new ReadOnlyDatabaseSet<AccountingDetailAnalysisValue>(this); }
    }
    public IReadOnlyDatabaseSet<PurchasingDocument> PurchasingDocuments
    {
      get { return new ReadOnlyDatabaseSet<PurchasingDocument>(this); }
    }
    public IReadOnlyDatabaseSet<PurchasingDetailLine> PurchasingDetailLines
    {
      get { return new ReadOnlyDatabaseSet<PurchasingDetailLine>(this); }
    }
    public IReadOnlyDatabaseSet<PurchasingDetailAnalysisValue> PurchasingDetailAnalysisValues
    {
      get { return new ReadOnlyDatabaseSet<PurchasingDetailAnalysisValue>(this); }
    }
    /// <summary>
    /// This is typed IDatabaseSet, unlike the neighbouring purchasing documents and lines, so
    /// callers can write detail links while the documents themselves stay behind the read-only
    /// interface.
    /// </summary>
    public IDatabaseSet<PurchasingDetailLink> PurchasingDetailLinks
    {
      get { return new DatabaseSet<PurchasingDetailLink>(this); }
    }
    public IReadOnlyDatabaseSet<SalesDocument> SalesDocuments
    {
      get { return new ReadOnlyDatabaseSet<SalesDocument>(this); }
    }
    public IReadOnlyDatabaseSet<SalesDetailLine> SalesDetailLines
    {
      get { return new ReadOnlyDatabaseSet<SalesDetailLine>(this); }
    }
    /// <summary>
    /// Sales detail links follow the same pattern: they are writable, while sales documents and
    /// lines are read-only.
    /// </summary>
    public IDatabaseSet<SalesDetailLink> SalesDetailLinks
    {
      get { return new DatabaseSet<SalesDetailLink>(this); }
    }

    public IReadOnlyDatabaseSet<AccountingDocumentType> AccountingDocumentTypes
    {
      get { return new ReadOnlyDatabaseSet<AccountingDocumentType>(this); }
    }
    public IReadOnlyDatabaseSet<DistributionDocumentType> DistributionDocumentTypes
    {
      get { return new ReadOnlyDatabaseSet<DistributionDocumentType>(this); }
    }

    public IReadOnlyDatabaseSet<Currency> Currencies
    {
      get { return new ReadOnlyDatabaseSet<Currency>(this); }
    }
    public IReadOnlyDatabaseSet<CurrencyRate> CurrencyRates
    {
      get { return new ReadOnlyDatabaseSet<CurrencyRate>(this); }
    }
    public IReadOnlyDatabaseSet<Period> Periods
    {
      get { return new ReadOnlyDatabaseSet<Period>(this); }
    }
    public IReadOnlyDatabaseSet<AccountPaymentTerm> AccountPaymentTerms
    {
      get { return new ReadOnlyDatabaseSet<AccountPaymentTerm>(this); }
    }

    public IReadOnlyDatabaseSet<AccountUserfieldValue> AccountUserfieldValues
    {
      get { return new ReadOnlyDatabaseSet<AccountUserfieldValue>(this); }
    }
    public IReadOnlyDatabaseSet<LedgerUserfieldDefinition> LedgerUserfieldDefinitions
    {
      get { return new ReadOnlyDatabaseSet<LedgerUserfieldDefinition>(this); }
    }
    public IReadOnlyDatabaseSet<UserfieldDefinition> UserfieldDefinitions
    {
      get { return new ReadOnlyDatabaseSet<UserfieldDefinition>(this); }
    }

    public IReadOnlyDatabaseSet<BankAccount> BankAccounts
    {
      get { return new ReadOnlyDatabaseSet<BankAccount>(this); }
    }

    public IReadOnlyDatabaseSet<BudgetProfile> BudgetProfiles
    {
      get { return new ReadOnlyDatabaseSet<BudgetProfile>(this); }
    }

    public IReadOnlyDatabaseSet<Budget> Budgets
    {
      get { return new ReadOnlyDatabaseSet<Budget>(this); }
    }

    public IReadOnlyDatabaseSet<DocumentSecurity> DocumentSecurity
    {
      get { return new ReadOnlyDatabaseSet<DocumentSecurity>(this); }
    }

    public IReadOnlyDatabaseSet<DocumentStatus> DocumentStatuses
    {
      get { return new ReadOnlyDatabaseSet<DocumentStatus>(this); }
    }

    public IReadOnlyDatabaseSet<DocumentTypeRange> DocumentTypeRanges
    {
      get { return new ReadOnlyDatabaseSet<DocumentTypeRange>(this); }
    }

    public IReadOnlyDatabaseSet<InterimDocument> InterimDocuments
    {
      get { return new ReadOnlyDatabaseSet<InterimDocument>(this); }
    }

    public IReadOnlyDatabaseSet<InterimDocumentDetail> InterimDocumentDetails
    {
      get { return new ReadOnlyDatabaseSet<InterimDocumentDetail>(this); }
    }

    public IReadOnlyDatabaseSet<NominalIndex> NominalIndices
    {
      get { return new ReadOnlyDatabaseSet<NominalIndex>(this); }
    }

    public IReadOnlyDatabaseSet<SalesLocation> SalesLocations
    {
      get { return new ReadOnlyDatabaseSet<SalesLocation>(this); }
    }

    public IReadOnlyDatabaseSet<PurchaseLocation> PurchaseLocations
    {
      get { return new ReadOnlyDatabaseSet<PurchaseLocation>(this); }
    }

    public IReadOnlyDatabaseSet<NominalAnalysis> NominalAnalysis
    {
      get { return new ReadOnlyDatabaseSet<NominalAnalysis>(this); }
    }

    public IReadOnlyDatabaseSet<RecurringDocument> RecurringDocuments
    {
      get { return new ReadOnlyDatabaseSet<RecurringDocument>(this); }
    }

    public IReadOnlyDatabaseSet<SalesStockItem> SalesStockItems
    {
      get { return new ReadOnlyDatabaseSet<SalesStockItem>(this); }
    }

    public IReadOnlyDatabaseSet<PurchaseStockItem> PurchaseStockItems
    {
      get { return new ReadOnlyDatabaseSet<PurchaseStockItem>(this); }
    }

    public IReadOnlyDatabaseSet<StockType> StockTypes
    {
      get { return new ReadOnlyDatabaseSet<StockType>(this); }
    }

    public IReadOnlyDatabaseSet<UserfieldSet> UserfieldSets
    {
      get { return new ReadOnlyDatabaseSet<UserfieldSet>(this); }
    }

    public IReadOnlyDatabaseSet<UserfieldSetEntry> UserfieldSetEntries
    {
      get { return new ReadOnlyDatabaseSet<UserfieldSetEntry>(this); }
    }

    public IReadOnlyDatabaseSet<Company> Companies
    {
      get { return new ReadOnlyDatabaseSet<Company>(this); }
    }

    /// <summary>
    /// The module setting, attachment and event sets below are likewise exposed through the
    /// writable interface.
    /// </summary>
    public IDatabaseSet<UserModuleSetting> UserModuleSettings
    {
      get { return new DatabaseSet<UserModuleSetting>(this); }
    }

    public IDatabaseSet<ModuleSetting> ModuleSettings
    {
      get { return new DatabaseSet<ModuleSetting>(this); }
    }

    public IReadOnlyDatabaseSet<DocumentRole> DocumentRoles
    {
      get { return new DatabaseSet<DocumentRole>(this); }
    }

    public IReadOnlyDatabaseSet<DocumentStatusRole> DocumentStatusRoles
    {
      get { return new DatabaseSet<DocumentStatusRole>(this); }
    }

    public IDatabaseSet<Attachment> Attachments
    {
      get { return new DatabaseSet<Attachment>(this); }
    }

    public IDatabaseSet<PurchasingEvent> PurchasingEvents
    {
      get { return new DatabaseSet<PurchasingEvent>(this); }
    }

    public IReadOnlyDatabaseSet<UserGroupRole> UserGroupRoles
    {
      get { return new ReadOnlyDatabaseSet<UserGroupRole>(this); }
    }

    public IDatabaseSet<FrameworkEvent> FrameworkEvents
    {
      get {  return new DatabaseSet<FrameworkEvent>(this); }
    }

    public IReadOnlyDatabaseSet<StockNominalSplit> StockNominalSplits
    {
      get { return new DatabaseSet<StockNominalSplit>(this); }
    }

    /// <summary>
    /// This is a generic accessor for entity types without a named property. Nothing here checks
    /// that T is part of the model built in OnModelCreating.
    /// </summary>
    public IReadOnlyDatabaseSet<T> ReadOnlyDatabaseSet<T>() where T : class
    {
      return new ReadOnlyDatabaseSet<T>(this);
    }

    /// <summary>
    /// Writable counterpart of ReadOnlyDatabaseSet&lt;T&gt;(), with the same absence of checks on
    /// T.
    /// </summary>
    public IDatabaseSet<T> DatabaseSet<T>() where T : class
    {
      return new DatabaseSet<T>(this);
    }

    /// <summary>
    /// EF calls this while building the model for the context. The configurations added here decide
    /// table and column names, so an entity without a registered configuration falls back to EF
    /// naming conventions.
    /// </summary>
    protected override void OnModelCreating(System.Data.Entity.DbModelBuilder modelBuilder)
    {
      // The base configuration runs first, so the ignores and mappings added below are applied on
      // top of whatever DataContextBase sets up.
      base.OnModelCreating(modelBuilder);

      // Excluding ProgressionDetail keeps EF from adding it to the model, even where a mapped
      // entity refers to it, so no table for it is expected.
      modelBuilder.Ignore<ProgressionDetail>();

      // GetEntityConfigurationsTypes also marks the collection as loaded, so from here on
      // StandardDataMappingCollection.Add throws. For example, a mapping registered as
      // StandardDataMapping<Commitment, CommitmentMapping> contributes CommitmentMapping to this
      // loop.
      foreach (Type entityConfigurationType in _dataMappingCollection.GetEntityConfigurationsTypes())
      {
        // Each configuration type needs a public parameterless constructor, as CommitmentMapping
        // and the other mapping classes have. The instance is typed dynamic so the call below
        // binds at run time to the generic Configurations.Add overload, with the entity type taken
        // from the instance's actual base class; a static call would need that entity type known
        // at compile time.
        dynamic entityConfiguration = Activator.CreateInstance(entityConfigurationType);
        // A type that no Add overload accepts fails here with a run-time binding error rather than
        // at compile time.
        modelBuilder.Configurations.Add(entityConfiguration);
      }
    }
  }
}
