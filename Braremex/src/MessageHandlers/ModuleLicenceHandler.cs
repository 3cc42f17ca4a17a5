/*
 * Admits a request only when the user in its session holds a named-user licence for the module
 * that the target controller belongs to. The controller is found through the configured controller
 * selector, and the module name is read from that controller descriptor's properties. The licence
 * check itself is delegated to the licence service. Requests to controllers with no module name,
 * or to the documentation module, skip the check. Refusals are thrown as UnauthorisedException
 * rather than returned, so the global exception handler turns them into 401 responses.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using Braremex.Application.Common;
using Braremex.Common;
using Braremex.Domain;
using Braremex.Domain.Constants;
using Braremex.Domain.Exceptions;

namespace Braremex.MessageHandlers
{
    public class ModuleLicenceHandler : DelegatingHandler
    {
        private readonly ILicenceService _licenceService;
        private readonly Log _log = Log.CreateFor<ModuleLicenceHandler>();
        /// <summary>
        /// Shared by all instances; it is filled from the first request's configuration and then
        /// reused for every later request.
        /// </summary>
        private static IHttpControllerSelector _controllerSelector;
        
        public ModuleLicenceHandler(ILicenceService licenceService)
        {
            _licenceService = licenceService ?? throw new ArgumentNullException(nameof(licenceService));
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            _log.Verbose($"Request: {request.RequestUri}");
            var controllerDescriptor = GetControllerDescriptor(request);
            _log.Verbose($"Controller : {controllerDescriptor?.ControllerName}");

            // A null or non-string value yields an empty name, which the next check treats as
            // needing no licence.
            var moduleName = controllerDescriptor.Properties[AppConstants.ModuleNameDescriptorPropertyKey] as string ?? 
                             string.Empty;

            // Some modules may not need a licence (documentation for example)
            if (string.IsNullOrWhiteSpace(moduleName) || moduleName.Equals("Braremex." + AppConstants.DocumentationPackageName))
            {
                return await base.SendAsync(request, cancellationToken);
            }

            // This handler does not look at AllowAnonymous, so an anonymous action in a licensed
            // module still needs a session here.
            var session = request.GetSession();

            // Unauthenticated user, "Nice Try" !
            if (session == null)
            {
                throw new UnauthorisedException($"You do not have a licence for the module '{moduleName}'.");
            }
            
            _log.Verbose($"Checking if user {session.UserId} has licence for module '{moduleName}'.");
            bool isLicenced;

            try
            {
                isLicenced = _licenceService.IsNamedUserForModule(session.UserId, moduleName);
            }
            catch (FrameworkException fex)
            {
                throw new UnauthorisedException($"The user {session.UserId} does not have a licence for the module '{moduleName}'.", fex);
            }

            // Shh, secret islands not open to the public
            if (!isLicenced)
            {
                throw new UnauthorisedException($"The user {session.UserId} does not have a licence for the module '{moduleName}'.");
            }

            _log.Verbose($"User is licenced.");

            return await base.SendAsync(request, cancellationToken);
        }

        private static HttpControllerDescriptor GetControllerDescriptor(HttpRequestMessage request)
        {
            if (_controllerSelector == null)
            {
                _controllerSelector = request.GetConfiguration().Services.GetService(typeof(IHttpControllerSelector)) as IHttpControllerSelector;
            }

            return _controllerSelector.SelectController(request);
        }
    }
}
