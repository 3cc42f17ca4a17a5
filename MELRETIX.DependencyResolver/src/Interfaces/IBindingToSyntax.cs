using System;

namespace MELRETIX.DependencyResolver.Interfaces
{
    public interface IBindingToSyntax<T>
    {
        /// <summary>
        /// A new instance is created on every resolve.
        /// </summary>
        void To<TImplementation>() where TImplementation : T;

        /// <summary>
        /// The factory is called on every resolve.
        /// </summary>
        void To<TImplementation>(Func<TImplementation> factory) where TImplementation : T;

        /// <summary>
        /// The same instance is returned on every resolve.
        /// </summary>
        void ToConstant(T instance);
    }
}
