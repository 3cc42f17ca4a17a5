/*
 * Starts the self-hosted Nancy web server on the address from the registry settings, using the
 * given bootstrapper. Failures are logged as a warning and rethrown, and success is logged only
 * after the host has started.
 */
using Braremex.Common;
using Braremex.Domain;
using Braremex.Nancy;
using Nancy.Hosting.Self;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Braremex.Startup.Activators
{
    [ExcludeFromCodeCoverage]
    public class NancyActivator
    {
        private readonly NancyBootstrapper _bootstrapper;
        private readonly Log _log = Log.CreateFor<NancyActivator>();

        public NancyActivator(NancyBootstrapper bootstrapper)
        {
            _bootstrapper = bootstrapper ?? throw new ArgumentNullException(nameof(bootstrapper));
        }

        public void Start(RegistrySettings settings)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            try
            {
                _log.Info($"Initialising web host as '{settings.Address}'");
                // With CreateAutomatically set, Nancy's self host tries to create any missing URL
                // reservation for the address itself.
                var hostConfig = new HostConfiguration
                {
                    UrlReservations =
                    {
                        CreateAutomatically = true
                    }
                };
                // An invalid Address makes new Uri throw inside the try, so it is logged and
                // rethrown like a start failure.
                new NancyHost(_bootstrapper, hostConfig, new Uri(settings.Address)).Start();
            }
            catch
            {
                _log.Warning("An exception has occurred whilst attempting to initialise the web host.");
                // A bare throw keeps the original exception and its stack trace.
                throw;
            }

            _log.Info("Web host initialised successfully.");
        }
    }
}
