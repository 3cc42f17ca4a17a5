/*
 * Connects a MELRETIX dependency resolver to an ASP.NET Web API HttpConfiguration. It installs an
 * adapter as the configuration's resolver and adds one JSON converter per binding, so JSON bodies
 * for bound types are deserialized into objects the resolver creates. Bindings that already exist
 * get converters now, and the OnBindingAdded handler covers bindings added after this call.
 */
using System;
using System.Linq;
using System.Web.Http;
using Newtonsoft.Json;
using MELRETIX.DependencyResolver.Interfaces;
using MELRETIX.DependencyResolver.Models;

namespace MELRETIX.DependencyResolver.WebApi
{
    public static class ExtentionMethods
    {
        public static void ConfigureWebApi(this IDependencyResolver dependencyResolver, HttpConfiguration configuration)
        {
            configuration.DependencyResolver = new WebApiDependencyResolver(dependencyResolver);

            foreach (var binding in dependencyResolver.GetBindings())
            {
                AddJsonConverterForBinding(binding, dependencyResolver, configuration);
            }

            dependencyResolver.OnBindingAdded += (sender, args) =>
            {
                AddJsonConverterForBinding(args.Binding, dependencyResolver, configuration);
            };
        }

        private static void AddJsonConverterForBinding(IBinding binding, IDependencyResolver dependencyResolver,
            HttpConfiguration configuration)
        {
            Func<Type, object> createInstanceFunction = (type) => dependencyResolver.Resolve(type);

            // The bound type is known only at run time, so JsonTypeResolver<BoundType> is built
            // through reflection. Single() throws unless the type has exactly one public
            // constructor.
            JsonConverter typeConverter =
                (JsonConverter)typeof(JsonTypeResolver<>).MakeGenericType(new[] { binding.BoundType })
                    .GetConstructors().Single().Invoke(new object[] { createInstanceFunction });
            configuration.Formatters.JsonFormatter.SerializerSettings.Converters.Add(typeConverter);
        }
    }
}
