/*
 * Maps ten purchasing service interfaces from the application layer to their concrete classes, so
 * the resolver can supply the matching implementation for each one.
 */
using MELRETIX.DependencyResolver.Interfaces;
using MELRETIX.DependencyResolver.Models;
using Braremex.Module.Purchasing.Application.Common;
using Braremex.Module.Purchasing.Application;

namespace Braremex.Module.Purchasing.Composition
{
    public class Resolver : DependencyResolverModule
    {
        /// <summary>
        /// Overrides the base module's registration hook. Each Bind call pairs one interface with
        /// one class, and no lifetime or scope is set here.
        /// </summary>
        public override void RegisterServices(IDependencyResolver dependencyResolver)
        {
            dependencyResolver.Bind<IInvoiceService>().To<InvoiceService>();
            dependencyResolver.Bind<IBudgetReviewService>().To<BudgetReviewService>();
            dependencyResolver.Bind<ICarryForwardService>().To<CarryForwardService>();
            dependencyResolver.Bind<IDocumentAccessService>().To<DocumentAccessService>();
            dependencyResolver.Bind<IRejectionKeyListService>().To<RejectionKeyListService>();
            dependencyResolver.Bind<IDetailLineService>().To<DetailLineService>();
            dependencyResolver.Bind<IDraftService>().To<DraftService>();
            dependencyResolver.Bind<IAccountingDocumentDisplayService>().To<AccountingDocumentDisplayService>();
            dependencyResolver.Bind<IDocumentService>().To<DocumentService>();
            // A new purchasing service is added by putting its own Bind line here.
            dependencyResolver.Bind<ILegacySettingsService>().To<LegacySettingsService>();
        }
    }
}
