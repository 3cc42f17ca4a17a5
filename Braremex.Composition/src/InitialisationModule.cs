/*
 * Maps three interfaces to their concrete types in the dependency resolver, including a registry
 * editor built for the application's registry subkey path.
 */
using MELRETIX.DependencyResolver.Interfaces;
using MELRETIX.DependencyResolver.Models;
using Braremex.Application;
using Braremex.Domain.Constants;
using Braremex.Application.Common;
using Braremex.Application.BusinessObjects;

namespace Braremex.Composition
{
    public class InitialisationModule : DependencyResolverModule
    {
        public override void RegisterServices(IDependencyResolver dependencyResolver)
        {
            dependencyResolver.Bind<IPSFNetSystem>().To<BusinessObject_System>();
            // A factory delegate creates the editor, passing AppConstants.RegistrySubKeyPath to
            // its constructor.
            dependencyResolver.Bind<IRegistryEditor>().To<RegistryEditor>(() => new RegistryEditor(AppConstants.RegistrySubKeyPath));
            dependencyResolver.Bind<IConnectionStringService>().To<ConnectionStringService>();
        }
    }
}
