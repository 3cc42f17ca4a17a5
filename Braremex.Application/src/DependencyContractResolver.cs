/*
 * Makes Json.NET build the objects it deserializes through the dependency resolver. It keeps
 * camel-cased property names, and a bound abstraction takes the contract of its implementation
 * type.
 */
using Newtonsoft.Json.Serialization;
using MELRETIX.DependencyResolver.Interfaces;
using System;
using System.Linq;

namespace Braremex.Application
{
    public class DependencyContractResolver : CamelCasePropertyNamesContractResolver
    {
        private readonly IDependencyResolver _dependencyResolver;

        public DependencyContractResolver(IDependencyResolver dependencyResolver)
        {
            _dependencyResolver = dependencyResolver ?? throw new ArgumentNullException(nameof(dependencyResolver));
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var contract = ResolveContract(objectType);
            // Instances are created by the resolver for the requested type rather than by
            // Json.NET's own constructor lookup.
            contract.DefaultCreator = () => { return _dependencyResolver.Resolve(objectType); };

            return contract;
        }

        private JsonObjectContract ResolveContract(Type objectType)
        {
            // The first binding for the type is used; with no binding the type's own contract is
            // built.
            var binding = _dependencyResolver.GetBindings().FirstOrDefault(t => t.BoundType == objectType);

            if (binding != null)
            {
                return base.CreateObjectContract(binding.ImplementationType);
            }

            return base.CreateObjectContract(objectType);
        }
    }
}
