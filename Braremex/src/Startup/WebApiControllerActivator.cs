/*
 * Creates Web API controllers through the request resolver rather than by reflection, so each
 * controller is located for its request and that request's session. Any failure is logged here and
 * then rethrown to Web API.
 */
using Braremex.Application.Common;
using Braremex.Common;
using Braremex.Domain;
using System;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;

namespace Braremex.Startup
{
    public class WebApiControllerActivator : IHttpControllerActivator
    {
        private readonly IRequestResolver _requestResolver;
        private readonly Log _log = Log.CreateFor<WebApiControllerActivator>();

        public WebApiControllerActivator(IRequestResolver requestResolver)
        {
            _requestResolver = requestResolver ?? throw new ArgumentNullException(nameof(requestResolver));
        }

        public IHttpController Create(HttpRequestMessage request, HttpControllerDescriptor controllerDescriptor, Type controllerType)
        {
            try
            {
                // A null request yields a null session and is still passed through to the
                // resolver.
                var session = request?.GetSession();
                var controller = _requestResolver.LocateForRequest(controllerType, request, session);

                // An object that is not an IHttpController makes this cast throw, which the catch
                // logs and rethrows.
                return (IHttpController) controller;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                throw;
            }
        }
    }
}
