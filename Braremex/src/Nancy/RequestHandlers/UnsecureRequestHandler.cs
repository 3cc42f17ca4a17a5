/*
 * Redirects plain-http requests to https with a 303 See Other. Secure requests return null, so
 * later static-content handlers run. The rewrite assumes the URL text starts with "http", since it
 * drops exactly four characters and prepends "https".
 */
using System.Diagnostics.CodeAnalysis;

using Nancy;
using Nancy.Responses;

using Braremex.Common;

namespace Braremex.Nancy.RequestHandlers
{
    [ExcludeFromCodeCoverage]
    public class UnsecureRequestHandler : RequestHandlerBase
    {
        private readonly Log _log = Log.CreateFor<UnsecureRequestHandler>();

        public Response HandleRequest(NancyContext context)
        {
            if (!context.Request.Url.IsSecure)
            {
                var unsecureUrl = context.Request.Url.ToString();
                // Only the scheme is changed; the path, query and port are kept.
                var secureUrl = "https" + unsecureUrl.Substring("http".Length);

                _log.Debug($"Redirecting unsecure request from '{unsecureUrl}' to '{secureUrl}'...");

                return new RedirectResponse(secureUrl, RedirectResponse.RedirectType.SeeOther);
            }

            return null;
        }
    }
}
