using System;
using System.Net.Http.Headers;
using System.Web.Http.Filters;

namespace Braremex.Filters
{
    /// <summary>
    /// Added globally, so these headers go on every action response. Responses cut short by message
    /// handlers never reach an action and do not get them.
    /// </summary>
    public class AddRequiredHeadersFilter : ActionFilterAttribute
    {
        /// <summary>
        /// Called after an action has completed executing
        /// </summary>
        /// <param name="actionExecutedContext">Context for this action</param>
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            if (actionExecutedContext.Response != null)
            {
                //// Disable web browser caching of API result.
                actionExecutedContext.Response.Headers.CacheControl = new CacheControlHeaderValue()
                {
                    NoCache = true, // we don't want caches to reuse responses without validation
                    NoStore = true, // this is a private response with personal information, don't put it in shared caches
                    MustRevalidate = true // we don't want stale responses.
                };

                // Used to disable old web browsers caching
                actionExecutedContext.Response.Headers.Pragma.Add(new NameValueHeaderValue("no-cache"));

                //// Security Headers

                // Enable XSS protection in browser.
                actionExecutedContext.Response.Headers.Add("X-XSS-Protection", "1; mode=block");

                // Prevent the content type being guessed, rely on response.mediaType.
                actionExecutedContext.Response.Headers.Add("X-Content-Type-Options", "nosniff");

                // Enable HSTS protocol.
                if (actionExecutedContext.Request.RequestUri.Scheme == "https")
                {
                    // One year of HTTPS-only access, sent only on requests that came in over
                    // HTTPS.
                    actionExecutedContext.Response.Headers.Add("Strict-Transport-Security", "max-age=31536000; includeSubDomains");
                }

                if (actionExecutedContext.Response.Content != null)
                {
                    // Expiring the content at once stops clients from treating it as fresh.
                    actionExecutedContext.Response.Content.Headers.Expires = DateTimeOffset.UtcNow;
                }
            }
        }
    }
}
