using System;

namespace MELRETIX.DependencyResolver.Interfaces
{
    /// <summary>
    /// A value for a constructor parameter, matched by Name when it has one, else by ArgumentType.
    /// </summary>
    public interface IConstructorArgument
    {
        string Name { get; }

        Type ArgumentType { get; }

        /// <summary>
        /// False when the value comes from ResolveFunction, which is called for each injection.
        /// </summary>
        bool HasInstance { get; }

        object Instance { get; }

        Func<object> ResolveFunction { get; }
    }
}
