/*
 * Refuses any request whose consumer key header is absent, or whose value is not among the
 * configured keys, with 403 Forbidden before later handlers or the controller run; accepted
 * requests continue down the pipeline unchanged.
 */
using Braremex.Domain;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Braremex.Domain.Constants;

namespace Braremex.MessageHandlers
{
    public class ConsumerKeyHandler : DelegatingHandler
    {
        private readonly RegistrySettings _settings;
        
        public ConsumerKeyHandler(RegistrySettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var authenticated = false;
            if (request.Headers.TryGetValues(AppConstants.ConsumerHeaderName, out var consumerKeyValues))
            {
                // Only the first header value counts, so a request that sends the header twice
                // with a bad key first is refused even if a later value is valid.
                var consumerKey = consumerKeyValues.FirstOrDefault();
                authenticated = _settings.ConsumerKeys.Contains(consumerKey);
            }
            if (!authenticated)
            {
                return request.CreateResponse(
                        HttpStatusCode.Forbidden, 
                        "You must provide a valid consumer key to access this resource");
            }

            return await base.SendAsync(request, cancellationToken);
        }
    }
}
