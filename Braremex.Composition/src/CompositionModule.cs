/*
 * Registers the program's interface-to-implementation bindings on a dependency resolver, for
 * business objects, data contexts with their entity mapping collections, and application services.
 * RegisterServices runs three binding passes in a fixed order, and the data-layer pass finishes by
 * filling two mapping collections and binding each one as a shared constant. Some registrations
 * call Resolve while binding is still going on, either to get a ready instance to bind as a
 * constant or to capture a value in a factory, so they depend on what was bound before them. Other
 * code then receives these shared objects through the resolver, among them a singleton licence,
 * plugin and session service and one in-memory upload dictionary.
 */
using Braremex.Application;
using Braremex.Application.BusinessObjects;
using Braremex.Application.Common;
using Braremex.Application.Common.Accounting;
using Braremex.Application.Common.Attachments;
using Braremex.Application.Services;
using Braremex.Application.Services.Attachments;
using Braremex.Application.Utilities;
using Braremex.Data;
using Braremex.Data.MelretixSystem;
using Braremex.Data.MelretixSystem.Mappings;
using Braremex.Data.Standard;
using Braremex.Data.Standard.Mappings;
using Braremex.Domain;
using Braremex.Domain.Common;
using Braremex.Domain.Accounting;
using Braremex.Licensing;
using Braremex.Licensing.Common;
using Newtonsoft.Json.Serialization;
using MELRETIX.DependencyResolver.Models;
using MELRETIXNetObjects;
using System.Collections.Concurrent;
using Braremex.Data.Common;

namespace Braremex.Composition
{
    /// <summary>
    /// Braremex module for dependency resolver.
    /// </summary>
    public class CompositionModule : DependencyResolverModule
    {
        /// <summary>
        /// The three passes run in this order, so the data-layer bindings already exist when
        /// BindApplicationLayerDependencies resolves its concrete services during registration. If
        /// these calls are reordered, those eager Resolve calls run against a resolver that has
        /// fewer bindings in place.
        /// </summary>
        public override void RegisterServices(MELRETIX.DependencyResolver.Interfaces.IDependencyResolver dependencyResolver)
        {
            this.BindBusinessObjects(dependencyResolver);
            this.BindDataLayerDependencies(dependencyResolver);
            this.BindApplicationLayerDependencies(dependencyResolver);
        }

        private void BindBusinessObjects(MELRETIX.DependencyResolver.Interfaces.IDependencyResolver dependencyResolver)
        {
            dependencyResolver.Bind<IPSFBO_Accounts>().To<PSFBO_Accounts>();
            dependencyResolver.Bind<IPSFBO_Budgets>().To<PSFBO_Budgets>();
            dependencyResolver.Bind<IPSFBO_Currencies>().To<PSFBO_Currencies>();
            dependencyResolver.Bind<IPSFBO_Documents>().To<PSFBO_Documents>();
            dependencyResolver.Bind<IPSFBO_Indices>().To<PSFBO_Indices>();
            dependencyResolver.Bind<IPSFBO_Keylists>().To<PSFBO_Keylists>();
            dependencyResolver.Bind<IPSFBO_Ledgers>().To<PSFBO_Ledgers>();
            dependencyResolver.Bind<IPSFBO_Locations>().To<PSFBO_Locations>();
            dependencyResolver.Bind<IPSFBO_Misc>().To<PSFBO_Misc>();
            dependencyResolver.Bind<IPSFBO_Nominals>().To<PSFBO_Nominals>();
            dependencyResolver.Bind<IPSFBO_Params>().To<PSFBO_Params>();
            dependencyResolver.Bind<IPSFBO_Periods>().To<PSFBO_Periods>();
            dependencyResolver.Bind<IPSFBO_Stock>().To<PSFBO_Stock>();
            dependencyResolver.Bind<IPSFBO_Taxes>().To<PSFBO_Taxes>();
            // Rebind rather than Bind replaces any IPSFNetSystem binding already present on the
            // resolver, so BusinessObject_System is what resolves. A plain Bind could leave two
            // bindings for the same interface.
            dependencyResolver.Rebind<IPSFNetSystem>().To<BusinessObject_System>();
        }

        /// <summary>
        /// Most services are bound with To, which lets the resolver build the class when it is
        /// asked for. Four are bound with ToConstant to an instance resolved right here, so every
        /// consumer of those interfaces gets that one object. A shared upload dictionary is also
        /// registered.
        /// </summary>
        private void BindApplicationLayerDependencies(MELRETIX.DependencyResolver.Interfaces.IDependencyResolver dependencyResolver)
        {
            // IContractResolver is the Newtonsoft.Json interface that decides how each type is
            // serialized. Binding it here lets any resolved consumer receive
            // DependencyContractResolver through the resolver.
            dependencyResolver.Bind<IContractResolver>().To<DependencyContractResolver>();

            dependencyResolver.Bind<IDataEncryptor>().To<DataEncryptor>();
            // The concrete LicenceService is resolved immediately, because ILicenceService has no
            // binding until this line completes. That single instance then answers every
            // ILicenceService request. Its constructor only sees bindings made above this line,
            // which includes IDataEncryptor and the whole data layer.
            dependencyResolver.Bind<ILicenceService>().ToConstant(dependencyResolver.Resolve<LicenceService>());
            dependencyResolver.Bind<IDatabaseSettingsService>().To<DatabaseSettingsService>();
            dependencyResolver.Bind<IFrameworkService>().To<FrameworkService>();
            dependencyResolver.Bind<IModuleSettingService>().To<ModuleSettingService>();
            dependencyResolver.Bind<IPluginModuleActivator>().To<PluginModuleActivator>();
            // Same pattern as the licence service: one PluginModulePackageReader is built at
            // registration and shared by everything that asks for the interface.
            dependencyResolver.Bind<IPluginModulePackageReader>().ToConstant(dependencyResolver.Resolve<PluginModulePackageReader>());
            // PluginModuleService is built now, after the package reader and activator bindings
            // above, and is then shared as a single instance for all IPluginModuleService
            // requests.
            dependencyResolver.Bind<IPluginModuleService>().ToConstant(dependencyResolver.Resolve<PluginModuleService>());
            dependencyResolver.Bind<IMelretixNetSessionGenerator>().To<MelretixNetSessionGenerator>();
            dependencyResolver.Bind<IRequestResolver>().To<RequestResolver>();
            // One SessionService instance is created at registration and handed to every consumer
            // of ISessionService. Any state it keeps is therefore shared across the whole resolver
            // rather than kept per request.
            dependencyResolver.Bind<ISessionService>().ToConstant(dependencyResolver.Resolve<SessionService>());
            dependencyResolver.Bind<ISystemSettingsService>().To<SystemSettingsService>();

            // Domain services for accounts, documents, budgets, currencies, ledgers, nominals,
            // stock, users and more are mapped interface-to-class with To. The resolver constructs
            // them on demand, so bindings made anywhere in RegisterServices are available to their
            // constructors.
            dependencyResolver.Bind<IAccountAttachmentService>().To<AccountAttachmentService>();
            dependencyResolver.Bind<IAccountIndexService>().To<AccountIndexService>();
            dependencyResolver.Bind<IAccountingDocumentService>().To<AccountingDocumentService>();
            dependencyResolver.Bind<IAccountingDocumentAttachmentService>().To<AccountingDocumentAttachmentService>();
            dependencyResolver.Bind<IAccountingDocumentTypeService>().To<AccountingDocumentTypeService>();
            dependencyResolver.Bind<IAccountPaymentTermService>().To<AccountPaymentTermService>();
            dependencyResolver.Bind<IAccountService>().To<AccountService>();
            dependencyResolver.Bind<IAccountTurnoverService>().To<AccountTurnoverService>();
            dependencyResolver.Bind<IAccountUserfieldValueService>().To<AccountUserfieldValueService>();
            dependencyResolver.Bind<IAuthorisationService>().To<AuthorisationService>();
            dependencyResolver.Bind<IBankAccountService>().To<BankAccountService>();
            dependencyResolver.Bind<IBudgetAttachmentService>().To<BudgetAttachmentService>();
            dependencyResolver.Bind<IBudgetProfileService>().To<BudgetProfileService>();
            dependencyResolver.Bind<IBudgetService>().To<BudgetService>();
            dependencyResolver.Bind<IChangePasswordService>().To<ChangePasswordService>();
            dependencyResolver.Bind<ICompaniesService>().To<CompaniesService>();
            dependencyResolver.Bind<ICurrencyRateService>().To<CurrencyRateService>();
            dependencyResolver.Bind<ICurrencyService>().To<CurrencyService>();
            dependencyResolver.Bind<IDocumentStatusRoleService>().To<DocumentStatusRoleService>();
            dependencyResolver.Bind<IDocumentStatusService>().To<DocumentStatusService>();
            dependencyResolver.Bind<IDocumentTypeRangeService>().To<DocumentTypeRangeService>();
            dependencyResolver.Bind<IFrameworkEventService>().To<FrameworkEventService>();            
            dependencyResolver.Bind<IIndexService>().To<IndexService>();
            dependencyResolver.Bind<IIndexValueService>().To<IndexValueService>();
            dependencyResolver.Bind<IInterimDocumentService>().To<InterimDocumentService>();
            dependencyResolver.Bind<IKeyListKeyService>().To<KeyListKeyService>();
            dependencyResolver.Bind<IKeyListService>().To<KeyListService>();            
            dependencyResolver.Bind<ILedgerService>().To<LedgerService>();
            dependencyResolver.Bind<ILedgerUserfieldDefinitionService>().To<LedgerUserfieldDefinitionService>();
            dependencyResolver.Bind<INominalAnalysisService>().To<NominalAnalysisService>();
            dependencyResolver.Bind<INominalIndexService>().To<NominalIndexService>();
            dependencyResolver.Bind<INominalService>().To<NominalService>();
            dependencyResolver.Bind<INominalAttachmentService>().To<NominalAttachmentService>();
            dependencyResolver.Bind<IParameterService>().To<ParameterService>();
            dependencyResolver.Bind<IPeriodService>().To<PeriodService>();
            dependencyResolver.Bind<IPurchaseLocationService>().To<PurchaseLocationService>();            
            dependencyResolver.Bind<IPurchaseStockItemService>().To<PurchaseStockItemService>();
            dependencyResolver.Bind<IPurchasingCommitmentService>().To<PurchasingCommitmentService>();
            dependencyResolver.Bind<IPurchasingDocumentService>().To<PurchasingDocumentService>();            
            dependencyResolver.Bind<IPurchasingDocumentAttachmentService>().To<PurchasingDocumentAttachmentService>();
            dependencyResolver.Bind<IPurchasingDocumentTypeService>().To<PurchasingDocumentTypeService>();
            dependencyResolver.Bind<IPurchasingEventService>().To<PurchasingEventService>();
            dependencyResolver.Bind<IRecurringDocumentService>().To<RecurringDocumentService>();
            dependencyResolver.Bind<ISalesCommitmentService>().To<SalesCommitmentService>();
            dependencyResolver.Bind<ISalesDocumentService>().To<SalesDocumentService>();
            dependencyResolver.Bind<ISalesDocumentAttachmentService>().To<SalesDocumentAttachmentService>();
            dependencyResolver.Bind<ISalesDocumentTypeService>().To<SalesDocumentTypeService>();            
            dependencyResolver.Bind<ISalesLocationService>().To<SalesLocationService>();
            dependencyResolver.Bind<ISalesStockItemService>().To<SalesStockItemService>();
            dependencyResolver.Bind<IStockTypeService>().To<StockTypeService>();
            dependencyResolver.Bind<IStockTypeAttachmentService>().To<StockTypeAttachmentService>();
            dependencyResolver.Bind<ISystemService>().To<SystemService>();
            dependencyResolver.Bind<ITaskService>().To<TaskService>();
            dependencyResolver.Bind<ITaxCodeService>().To<TaxCodeService>();
            dependencyResolver.Bind<IUploadService>().To<UploadService>();
            dependencyResolver.Bind<IUserfieldDefinitionService>().To<UserfieldDefinitionService>();
            dependencyResolver.Bind<IUserfieldSetEntryService>().To<UserfieldSetEntryService>();
            dependencyResolver.Bind<IUserfieldSetService>().To<UserfieldSetService>();
            dependencyResolver.Bind<IUserService>().To<UserService>();

            // One ConcurrentDictionary keyed by Guid is created here and bound as a constant, so
            // every consumer that resolves it reads and writes the same FileUpload entries.
            // ConcurrentDictionary allows those reads and writes from several threads without
            // external locking.
            dependencyResolver.Bind<ConcurrentDictionary<System.Guid, FileUpload>>().ToConstant(new ConcurrentDictionary<System.Guid, FileUpload>());
        }

        /// <summary>
        /// Binds the data contexts and the SQL executor, then fills and binds the two entity
        /// mapping collections. IConnectionStringWrapper must already be resolvable when this runs,
        /// because it is requested on the first line.
        /// </summary>
        private void BindDataLayerDependencies(MELRETIX.DependencyResolver.Interfaces.IDependencyResolver dependencyResolver)
        {
            // Resolved once at registration and captured by the factory below. Only
            // ConnectionString is read later, each time a system data context is created, so the
            // value in effect at that moment is the one used.
            var connectionStringWrapper = dependencyResolver.Resolve<IConnectionStringWrapper>();
            dependencyResolver.Bind<IStandardDataContext>().To<StandardDataContext>();
            // The factory builds each MelretixSystemDataContext from the captured connection
            // string and the mapping collection. IMelretixSystemDataMappingCollection is looked up
            // when the factory runs, not here, which is why it can be bound later by
            // BindMelretixSystemDataMappings without breaking this line.
            dependencyResolver.Bind<IMelretixSystemDataContext>().To<MelretixSystemDataContext>(() => new MelretixSystemDataContext(connectionStringWrapper.ConnectionString, dependencyResolver.Resolve<IMelretixSystemDataMappingCollection>()));
            dependencyResolver.Bind<ISqlExecutor>().To<SqlExecutor>();

            // The mapping collections are bound after the context bindings. This works only
            // because the contexts resolve their mappings lazily, when a context is first
            // requested.
            BindMelretixSystemDataMappings(dependencyResolver);
            BindStandardDataMappings(dependencyResolver);
        }

        /// <summary>
        /// Builds the mapping collection for the system data context. Each entry pairs an entity
        /// type with its mapping class: Database, DatabaseAccess, Session, SystemSetting, Task and
        /// User. Entities without an entry here have no mapping in that context's collection.
        /// </summary>
        private void BindMelretixSystemDataMappings(MELRETIX.DependencyResolver.Interfaces.IDependencyResolver dependencyResolver)
        {
            // The concrete collection type is resolved and filled in place before the interface
            // binding below is made, so nothing can receive it half-filled through
            // IMelretixSystemDataMappingCollection.
            var melretixSystemDataMappings = dependencyResolver.Resolve<MelretixSystemDataMappingCollection>();
            melretixSystemDataMappings.Add(new MelretixSystemDataMapping<Database, DatabaseMapping>());
            melretixSystemDataMappings.Add(new MelretixSystemDataMapping<DatabaseAccess, DatabaseAccessMapping>());
            melretixSystemDataMappings.Add(new MelretixSystemDataMapping<Session, SessionMapping>());
            melretixSystemDataMappings.Add(new MelretixSystemDataMapping<SystemSetting, SystemSettingMapping>());
            melretixSystemDataMappings.Add(new MelretixSystemDataMapping<Task, TaskMapping>());
            melretixSystemDataMappings.Add(new MelretixSystemDataMapping<User, UserMapping>());

            // Constant binding, so the MelretixSystemDataContext factory always receives this filled
            // instance rather than a fresh, empty one.
            dependencyResolver.Bind<IMelretixSystemDataMappingCollection>().ToConstant(melretixSystemDataMappings);
        }

        /// <summary>
        /// Builds the mapping collection for the standard data context in the same way: each
        /// StandardDataMapping pairs a domain entity with its mapping class. This covers accounts,
        /// documents and their detail lines, links and analysis values, currencies, periods,
        /// userfields, budgets, stock, attachments, security, roles and events.
        /// </summary>
        private void BindStandardDataMappings(MELRETIX.DependencyResolver.Interfaces.IDependencyResolver dependencyResolver)
        {
            // Resolved as the concrete StandardDataMappingCollection so that Add can be called
            // before the collection is exposed through IStandardDataMappingCollection at the end
            // of this method.
            var standardDataMappings = dependencyResolver.Resolve<StandardDataMappingCollection>();
            standardDataMappings.Add(new StandardDataMapping<DatabaseSetting, DatabaseSettingMapping>());
            standardDataMappings.Add(new StandardDataMapping<Nominal, NominalMapping>());            
            standardDataMappings.Add(new StandardDataMapping<Comment, CommentMapping>());
            standardDataMappings.Add(new StandardDataMapping<Ledger, LedgerMapping>());
            standardDataMappings.Add(new StandardDataMapping<CoreAccount, CoreAccountMapping>());
            standardDataMappings.Add(new StandardDataMapping<NameAccount, NameAccountMapping>());
            standardDataMappings.Add(new StandardDataMapping<TaxAccount, TaxAccountMapping>());
            standardDataMappings.Add(new StandardDataMapping<NameBankInfo, NameBankInfoMapping>());
            standardDataMappings.Add(new StandardDataMapping<SubContractAccount, SubContractAccountMapping>());
            standardDataMappings.Add(new StandardDataMapping<KeyList, KeyListMapping>());
            standardDataMappings.Add(new StandardDataMapping<KeyListKey, KeyListKeyMapping>());
            standardDataMappings.Add(new StandardDataMapping<Index, IndexMapping>());
            standardDataMappings.Add(new StandardDataMapping<IndexValue, IndexValueMapping>());
            standardDataMappings.Add(new StandardDataMapping<AccountIndex, AccountIndexMapping>());
            // Accounting, purchasing and sales documents are each registered together with their
            // detail-line types. Purchasing and sales also get their detail-link types, so the
            // context has a mapping for each of these entities.
            standardDataMappings.Add(new StandardDataMapping<AccountingDocument, AccountingDocumentMapping>());
            standardDataMappings.Add(new StandardDataMapping<AccountingDetailLine, AccountingDetailLineMapping>());
            standardDataMappings.Add(new StandardDataMapping<PurchasingDocument, PurchasingDocumentMapping>());
            standardDataMappings.Add(new StandardDataMapping<PurchasingDetailLine, PurchasingDetailLineMapping>());
            standardDataMappings.Add(new StandardDataMapping<PurchasingDetailLink, PurchasingDetailLinkMapping>());
            standardDataMappings.Add(new StandardDataMapping<SalesDocument, SalesDocumentMapping>());
            standardDataMappings.Add(new StandardDataMapping<SalesDetailLine, SalesDetailLineMapping>());
            standardDataMappings.Add(new StandardDataMapping<SalesDetailLink, SalesDetailLinkMapping>());
            standardDataMappings.Add(new StandardDataMapping<AccountingDocumentType, AccountingDocumentTypeMapping>());
            standardDataMappings.Add(new StandardDataMapping<DistributionDocumentType, DistributionDocumentTypeMapping>());
            standardDataMappings.Add(new StandardDataMapping<Currency, CurrencyMapping>());            
            standardDataMappings.Add(new StandardDataMapping<CurrencyRate, CurrencyRateMapping>());
            standardDataMappings.Add(new StandardDataMapping<Period, PeriodMapping>());
            standardDataMappings.Add(new StandardDataMapping<AccountPaymentTerm, AccountPaymentTermMapping>());
            standardDataMappings.Add(new StandardDataMapping<UserfieldDefinition, UserfieldDefinitionMapping>());
            standardDataMappings.Add(new StandardDataMapping<LedgerUserfieldDefinition, LedgerUserfieldDefinitionMapping>());
            standardDataMappings.Add(new StandardDataMapping<AccountUserfieldValue, AccountUserfieldValueMapping>());
            standardDataMappings.Add(new StandardDataMapping<BankAccount, BankAccountMapping>());
            standardDataMappings.Add(new StandardDataMapping<BudgetProfile, BudgetProfileMapping>());
            standardDataMappings.Add(new StandardDataMapping<Budget, BudgetMapping>());            
            standardDataMappings.Add(new StandardDataMapping<DocumentStatus, DocumentStatusMapping>());
            standardDataMappings.Add(new StandardDataMapping<DocumentTypeRange, DocumentTypeRangeMapping>());
            standardDataMappings.Add(new StandardDataMapping<InterimDocument, InterimDocumentMapping>());
            standardDataMappings.Add(new StandardDataMapping<InterimDocumentDetail, InterimDocumentDetailMapping>());
            standardDataMappings.Add(new StandardDataMapping<NominalIndex, NominalIndexMapping>());
            standardDataMappings.Add(new StandardDataMapping<SalesLocation, SalesLocationMapping>());
            standardDataMappings.Add(new StandardDataMapping<PurchaseLocation, PurchasingLocationMapping>());
            standardDataMappings.Add(new StandardDataMapping<NominalAnalysis, NominalAnalysisMapping>());
            standardDataMappings.Add(new StandardDataMapping<RecurringDocument, RecurringDocumentMapping>());
            standardDataMappings.Add(new StandardDataMapping<SalesStockItem, SalesStockItemMapping>());
            standardDataMappings.Add(new StandardDataMapping<PurchaseStockItem, PurchaseStockItemMapping>());
            standardDataMappings.Add(new StandardDataMapping<StockType, StockTypeMapping>());
            standardDataMappings.Add(new StandardDataMapping<UserfieldSet, UserfieldSetMapping>());
            standardDataMappings.Add(new StandardDataMapping<UserfieldSetEntry, UserfieldSetEntryMapping>());                                                            
            standardDataMappings.Add(new StandardDataMapping<Company, CompanyMapping>());            
            standardDataMappings.Add(new StandardDataMapping<ModuleSetting, ModuleSettingMapping>());

            // The entries below continue the same collection. Settings per user, commitments,
            // document roles and status roles, attachments, nominal splits, document security,
            // purchasing and framework events are all mapped alongside the entities above.
            standardDataMappings.Add(new StandardDataMapping<UserModuleSetting, UserModuleSettingMapping>());
            standardDataMappings.Add(new StandardDataMapping<Commitment, CommitmentMapping>());
            standardDataMappings.Add(new StandardDataMapping<DocumentRole, DocumentRoleMapping>());                                            
            standardDataMappings.Add(new StandardDataMapping<DocumentStatusRole, DocumentStatusRoleMapping>());
            standardDataMappings.Add(new StandardDataMapping<Attachment, AttachmentMapping>());           
            standardDataMappings.Add(new StandardDataMapping<NominalSplit, NominalSplitMapping>());
            standardDataMappings.Add(new StandardDataMapping<DocumentSecurity, DocumentSecurityMapping>());
            standardDataMappings.Add(new StandardDataMapping<PurchasingEvent, PurchasingEventMapping>());
            standardDataMappings.Add(new StandardDataMapping<UserGroupRole, UserGroupRoleMapping>());
            standardDataMappings.Add(new StandardDataMapping<AccountingDetailAnalysisValue, AccountingDetailAnalysisValueMapping>());
            standardDataMappings.Add(new StandardDataMapping<PurchasingDetailAnalysisValue, PurchasingDetailAnalysisValueMapping>());
            standardDataMappings.Add(new StandardDataMapping<FrameworkEvent, FrameworkEventMapping>());
            standardDataMappings.Add(new StandardDataMapping<StockNominalSplit, StockNominalSplitMapping>());
            // Bound as a constant, like the system mappings, so every consumer of
            // IStandardDataMappingCollection gets this filled instance. An entity must be added
            // above this line to be present in the collection that consumers receive.
            dependencyResolver.Bind<IStandardDataMappingCollection>().ToConstant(standardDataMappings);
        }
    }
}
