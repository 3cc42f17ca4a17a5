/*
 * Wraps a Ninject kernel and records each binding made through it in a locked list that
 * GetBindings copies and OnBindingAdded reports. Bind and Rebind only return a syntax object; its
 * To or ToConstant call binds the kernel, then records the binding and raises the event. Modules
 * register in bulk, given directly or found in an assembly, and Resolve hands its arguments to the
 * kernel as parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MELRETIX.DependencyResolver.Interfaces;
using MELRETIX.DependencyResolver.Models;
using Ninject;
using Ninject.Activation;
using Ninject.Parameters;
using Ninject.Planning.Targets;
using IConstructorArgument = MELRETIX.DependencyResolver.Interfaces.IConstructorArgument;

namespace MELRETIX.DependencyResolver
{
    /// <summary>
    /// Container on top of a Ninject kernel. Bindings made with To are transient, ToConstant ones
    /// are singletons, and unbound concrete classes are created without a binding. The resolver
    /// is bound to itself as IDependencyResolver.
    /// </summary>
    public class DependencyResolver : IDependencyResolver
    {
        private readonly IKernel _kernel;
        /// <summary>
        /// The self-binding made in the constructor is not in this list; every access locks on the
        /// list itself.
        /// </summary>
        private readonly List<IBinding> _bindings = new List<IBinding>();

        public event EventHandler<BindingAddedEventArgs> OnBindingAdded;

        public DependencyResolver()
        {
            _kernel = new StandardKernel(new NinjectSettings { LoadExtensions = false });
            _kernel.Bind<IDependencyResolver>().ToConstant(this);
        }

        public IBindingToSyntax<T> Bind<T>()
        {
            // Binding a type twice without Rebind leaves two kernel bindings, and Ninject then
            // can't choose one on resolve.
            return new BindingToSyntax<T>(this);
        }

        public IBindingToSyntax<T> Rebind<T>()
        {
            // The old bindings are gone before the new one exists, so the following To call leaves
            // T with one binding; the removal raises no event.
            _kernel.Unbind<T>();
            lock (_bindings)
            {
                _bindings.RemoveAll(x => x.BoundType == typeof(T));
            }
            return new BindingToSyntax<T>(this);
        }

        public void Bind(Type boundType, Type implementationType, IConstructorArgument[] constructorArguments)
        {
            var syntax = _kernel.Bind(boundType).To(implementationType);
            // Arguments given at binding time belong to this class only, so they are not passed on
            // to its dependencies.
            foreach (var argument in constructorArguments ?? new IConstructorArgument[0])
            {
                syntax.WithParameter(ToParameter(argument, false));
            }
            AddBinding(boundType, implementationType);
        }

        public T Resolve<T>(params IConstructorArgument[] constructorArguments)
        {
            return (T)Resolve(typeof(T), constructorArguments);
        }

        /// <summary>
        /// Arguments given here reach every class created for this resolve, not only the
        /// requested one, so per-request values get to nested dependencies.
        /// </summary>
        public object Resolve(Type type, params IConstructorArgument[] constructorArguments)
        {
            // Each value is read when the kernel injects it, so a ResolveFunction runs once per
            // injected parameter.
            var parameters = (constructorArguments ?? new IConstructorArgument[0])
                .Select(x => ToParameter(x, true))
                .ToArray();
            // An unbound concrete class is built directly; an unbound interface makes Get throw.
            return _kernel.Get(type, parameters);
        }

        public IEnumerable<IBinding> GetBindings()
        {
            lock (_bindings)
            {
                // A copy, so callers can enumerate it while other threads add bindings.
                return _bindings.ToList();
            }
        }

        public void LoadModule(DependencyResolverModule module)
        {
            if (module == null)
                throw new ArgumentNullException(nameof(module));
            module.RegisterServices(this);
        }

        public void LoadModule(string assemblyPath)
        {
            var assembly = Assembly.LoadFrom(assemblyPath);
            // GetTypes throws when a type of the assembly can't be loaded, and then no module of
            // it is registered.
            var moduleTypes = assembly.GetTypes()
                .Where(x => x.IsClass && !x.IsAbstract && typeof(DependencyResolverModule).IsAssignableFrom(x));

            foreach (var moduleType in moduleTypes)
            {
                // Each module needs a public parameterless constructor, or Activator throws after
                // the earlier modules have registered.
                LoadModule((DependencyResolverModule)Activator.CreateInstance(moduleType));
            }
        }

        private void AddBinding(Type boundType, Type implementationType)
        {
            var binding = new Binding(boundType, implementationType);
            lock (_bindings)
            {
                _bindings.Add(binding);
            }
            // Raised after the kernel binding and outside the lock, so a handler may resolve the
            // new type.
            OnBindingAdded?.Invoke(this, new BindingAddedEventArgs(binding));
        }

        private static IParameter ToParameter(IConstructorArgument argument, bool shouldInherit)
        {
            // The value is taken at injection time: the fixed instance, or a new ResolveFunction
            // call each time.
            Func<IContext, ITarget, object> value =
                (context, target) => argument.HasInstance ? argument.Instance : argument.ResolveFunction();

            // A name matches the constructor parameter of that name; without one, a parameter of
            // ArgumentType matches.
            if (argument.Name != null)
                return new Ninject.Parameters.ConstructorArgument(argument.Name, value, shouldInherit);

            return new TypeMatchingConstructorArgument(argument.ArgumentType, value, shouldInherit);
        }

        private class BindingToSyntax<T> : IBindingToSyntax<T>
        {
            private readonly DependencyResolver _resolver;

            public BindingToSyntax(DependencyResolver resolver)
            {
                _resolver = resolver;
            }

            public void To<TImplementation>() where TImplementation : T
            {
                _resolver._kernel.Bind<T>().To<TImplementation>();
                _resolver.AddBinding(typeof(T), typeof(TImplementation));
            }

            public void To<TImplementation>(Func<TImplementation> factory) where TImplementation : T
            {
                if (factory == null)
                    throw new ArgumentNullException(nameof(factory));
                // The recorded implementation is TImplementation even when the factory returns a
                // subtype.
                _resolver._kernel.Bind<T>().ToMethod(context => factory());
                _resolver.AddBinding(typeof(T), typeof(TImplementation));
            }

            public void ToConstant(T instance)
            {
                _resolver._kernel.Bind<T>().ToConstant(instance);
                // A null instance is recorded with T as its implementation type.
                _resolver.AddBinding(typeof(T), instance == null ? typeof(T) : instance.GetType());
            }
        }
    }
}
