/*
 * Adapts the MELRETIX resolver to Web API's IDependencyResolver so the framework can request
 * controllers and services from it. Any resolution failure becomes null, which Web API treats as
 * no registration and falls back to its own defaults.
 */
using System;
using System.Collections.Generic;
using System.Web.Http.Dependencies;

namespace MELRETIX.DependencyResolver.WebApi
{
    public class WebApiDependencyResolver : IDependencyResolver
    {
        private readonly MELRETIX.DependencyResolver.Interfaces.IDependencyResolver _dependencyResolver;

        public WebApiDependencyResolver(MELRETIX.DependencyResolver.Interfaces.IDependencyResolver dependencyResolver)
        {
            if (dependencyResolver == null)
            {
                throw new ArgumentNullException("dependencyResolver");
            }
            _dependencyResolver = dependencyResolver;
        }

        public object GetService(Type serviceType)
        {
            try
            {
                return _dependencyResolver.Resolve(serviceType);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns at most one instance: an empty list when GetService yields null, otherwise a
        /// one-element list.
        /// </summary>
        public IEnumerable<object> GetServices(Type serviceType)
        {
            List<object> services = new List<object>();
            object service = GetService(serviceType);

            if (service == null)
            {
                return services;
            }
            services.Add(service);
            return services;
        }
        /// <summary>
        /// Each scope is a new adapter over the same underlying resolver, so it resolves exactly as
        /// the root does. Dispose is empty, so ending a scope releases nothing.
        /// </summary>
        public IDependencyScope BeginScope()
        {
            return new WebApiDependencyResolver(_dependencyResolver);
        }
        public void Dispose()
        {
        }
    }
}
