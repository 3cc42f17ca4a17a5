/*
 * Holds a constructor argument in one of three forms: a named fixed value, a fixed value matched
 * by type, or a function matched by type and called at each injection.
 */
using System;
using MELRETIX.DependencyResolver.Interfaces;

namespace MELRETIX.DependencyResolver.Models
{
    public class ConstructorArgument : IConstructorArgument
    {
        public ConstructorArgument(string name, Type argumentType, object instance)
        {
            // An empty name is refused too, so in this class a non-null Name always means a match
            // by name.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));
            Name = name;
            ArgumentType = argumentType ?? throw new ArgumentNullException(nameof(argumentType));
            // A null instance is allowed and still counts as HasInstance.
            Instance = instance;
            HasInstance = true;
        }

        public ConstructorArgument(Type argumentType, object instance)
        {
            ArgumentType = argumentType ?? throw new ArgumentNullException(nameof(argumentType));
            Instance = instance;
            HasInstance = true;
        }

        public ConstructorArgument(Type argumentType, Func<object> resolveFunction)
        {
            ArgumentType = argumentType ?? throw new ArgumentNullException(nameof(argumentType));
            // HasInstance stays false, which makes the resolver call the function instead of
            // reading Instance.
            ResolveFunction = resolveFunction ?? throw new ArgumentNullException(nameof(resolveFunction));
        }

        public string Name { get; }

        public Type ArgumentType { get; }

        public bool HasInstance { get; }

        public object Instance { get; }

        public Func<object> ResolveFunction { get; }
    }
}
