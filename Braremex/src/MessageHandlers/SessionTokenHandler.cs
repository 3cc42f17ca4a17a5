/*
 * Requires a valid session token for every action that is not marked AllowAnonymous. For each
 * request it resolves the target controller and action the way routing will, and it answers 400 if
 * either cannot be found. Anonymous actions skip the check. For any other action it loads the
 * session for the token, verifies it against the caller's IP address and stores it in the request
 * properties for later handlers and controllers. Failures from the session service are rethrown as
 * UnauthorisedException, which the global exception handler turns into a 401.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Web.Http.Hosting;
using System.Web.Http.Routing;
using Braremex.Application.Common;
using Braremex.Domain;
using Braremex.Domain.Exceptions;
using AppConstants = Braremex.Domain.Constants.AppConstants;
using Braremex.Domain.Constants;

namespace Braremex.MessageHandlers
{
    public class SessionTokenHandler : DelegatingHandler
    {
        private readonly ISessionService _sessionService;

        public SessionTokenHandler(ISessionService sessionService)
        {
            _sessionService = sessionService ?? throw new ArgumentNullException(nameof(sessionService));
        }

        /// <summary>
        /// Like the selector in ModuleLicenceHandler, it is cached statically from the first
        /// request and shared by all instances.
        /// </summary>
        private static IHttpControllerSelector _controllerSelector;

        private bool IsAnonymousAccessAllowed(HttpControllerDescriptor controllerDescriptor, HttpActionDescriptor actionDescriptor)
        {
            var allowAnonymousControllerAttributes = controllerDescriptor.GetCustomAttributes<AllowAnonymousAttribute>();
            var allowAnonymousActionAttributes = actionDescriptor.GetCustomAttributes<AllowAnonymousAttribute>();
            // An attribute at either level is enough. Login and ChangePassword carry it on the
            // action, so they pass without a token, while Logout and VerifySessionToken do not and
            // need one.
            return allowAnonymousControllerAttributes.Count > 0 || allowAnonymousActionAttributes.Count > 0;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var controllerDescriptor = GetControllerDescriptor(request);
            if (controllerDescriptor == null)
            {
                return request.CreateResponse(HttpStatusCode.BadRequest);
            }

            var actionDescriptor = GetActionDescriptor(request, controllerDescriptor);
            if (actionDescriptor == null)
            {
                return request.CreateResponse(HttpStatusCode.BadRequest);
            }

            //To ignore session token check if 'AllowAnonymous' attribute found on controller/action.
            if (IsAnonymousAccessAllowed(controllerDescriptor, actionDescriptor))
            {
                return await base.SendAsync(request, cancellationToken);
            }

            Session session;
            try
            {
                var token = request.GetSessionToken();
                session = _sessionService.GetSession(token);
                _sessionService.VerifySession(token, request.GetClientIpAddress());
            }
            catch (Exception ex)
            {
                // The original message and inner exception are kept, so the client sees the
                // session service's reason with a 401 status.
                throw new UnauthorisedException(ex.Message, ex);
            }

            // The session is stored only when a token was checked; anonymous requests carry no
            // session under this key.
            request.Properties[AppConstants.HttpMessageRequestSessionKey] = session;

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

        private static HttpActionDescriptor GetActionDescriptor(HttpRequestMessage request, HttpControllerDescriptor controllerDescriptor)
        {
            var configuration = request.GetConfiguration();
            var routeData = configuration.Routes.GetRouteData(request);
            var controllerContext = new HttpControllerContext(configuration, routeData, request)
            {
                ControllerDescriptor = controllerDescriptor
            };
            // Route data is also put in the request properties, so later code that reads the route
            // from the request sees the same match.
            request.Properties[HttpPropertyKeys.HttpRouteDataKey] = routeData;
            controllerContext.RouteData = routeData;

            // A fresh default action selector is used, independent of any action selector
            // registered in the configuration's services.
            var selector = new ApiControllerActionSelector();

            return selector.SelectAction(controllerContext);
        }
    }
}
