using System;
using System.Collections.Generic;
using MELRETIX.DependencyResolver.Models;

namespace MELRETIX.DependencyResolver.Interfaces
{
    /// <summary>
    /// The container every part registers its classes with and resolves them from.
    /// </summary>
    public interface IDependencyResolver
    {
        /// <summary>
        /// Raised each time a binding is made, also for bindings made by Rebind.
        /// </summary>
        event EventHandler<BindingAddedEventArgs> OnBindingAdded;

        IBindingToSyntax<T> Bind<T>();

        /// <summary>
        /// Removes every binding of T before the new one is made.
        /// </summary>
        IBindingToSyntax<T> Rebind<T>();

        void Bind(Type boundType, Type implementationType, IConstructorArgument[] constructorArguments);

        T Resolve<T>(params IConstructorArgument[] constructorArguments);

        object Resolve(Type type, params IConstructorArgument[] constructorArguments);

        IEnumerable<IBinding> GetBindings();

        void LoadModule(DependencyResolverModule module);

        /// <summary>
        /// Loads the assembly at the path and every DependencyResolverModule in it.
        /// </summary>
        void LoadModule(string assemblyPath);
    }
}
