using MELRETIX.DependencyResolver.Interfaces;

namespace MELRETIX.DependencyResolver.Models
{
    /// <summary>
    /// A set of bindings loaded with IDependencyResolver.LoadModule; a plug-in composition dll
    /// holds one or more of these, each with a public parameterless constructor.
    /// </summary>
    public abstract class DependencyResolverModule
    {
        public abstract void RegisterServices(IDependencyResolver dependencyResolver);
    }
}
