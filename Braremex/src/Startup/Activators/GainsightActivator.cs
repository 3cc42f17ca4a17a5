/*
 * Registers the Gainsight client's tracking, tag and settings services with the resolver, giving
 * them constructor arguments it reads at registration time. The server name comes from the bound
 * connection string and the version from the framework service, so both IFrameworkService and
 * IConnectionStringWrapper must already be resolvable when this runs.
 */
using Braremex.Application.Common;
using Braremex.Common;
using Braremex.Domain.Common;
using BRAROZO.Online.Services.GainsightClient.Interfaces;
using BRAROZO.Online.Services.GainsightClient.Services;
using MELRETIX.DependencyResolver.Interfaces;
using MELRETIX.DependencyResolver.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ConstructorArgument = MELRETIX.DependencyResolver.Models.ConstructorArgument;

namespace Braremex.Startup.Activators
{
    internal static class GainsightActivator
    {
        internal static void RegisterServices(IDependencyResolver dependencyResolver)
        {
            var frameworkService = dependencyResolver.Resolve<IFrameworkService>();
            var connectionStringWrapper = dependencyResolver.Resolve<IConnectionStringWrapper>();
            // One argument object is shared by the tracking and tag bindings, so both get the same
            // server name.
            var serverRegConstructorArg = new ConstructorArgument("serverName", typeof(string), connectionStringWrapper.GetServer());
            var constructorArgs = new List<ConstructorArgument>
            {
                new ConstructorArgument("productName", typeof(string), "Northwind Procurement"),
                serverRegConstructorArg,
                new ConstructorArgument("version", typeof(Version), new System.Version(frameworkService.GetCurrentVersion()))
            };

            dependencyResolver.Bind(typeof(ITrackingService), typeof(TrackingService), constructorArgs.ToArray());
            dependencyResolver.Bind(typeof(ITagService), typeof(TagService), new IConstructorArgument[] { serverRegConstructorArg });
            // An empty argument array binds SettingsService with no preset constructor values.
            dependencyResolver.Bind(typeof(ISettingsService), typeof(SettingsService), new IConstructorArgument[0]);
        }
    }
}
