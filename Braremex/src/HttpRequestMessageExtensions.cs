/*
 * Reads per-request data from a Web API request message: the client IP address, the session token
 * cookie and a stored session object. The IP is looked up first through a hosting context stored
 * under a property key, then through a remote-endpoint property. Either result passes through
 * NormaliseLocalhost, so the IPv6 loopback reads as 127.0.0.1. A missing token is an error, while
 * a missing session just yields null.
 */
using System.Linq;
using System.Net.Http;

using Braremex.Domain;
using Braremex.Domain.Constants;
using Braremex.Domain.Exceptions;

namespace Braremex
{
    public static class HttpRequestMessageExtensions
    {
        private const string HttpContext = "MS_HttpContext";
        private const string RemoteEndpointMessage = "System.ServiceModel.Channels.RemoteEndpointMessageProperty";
        public static string GetClientIpAddress(this HttpRequestMessage request)
        {
            if (request.Properties.ContainsKey(HttpContext))
            {
                // Both property values are read as dynamic, so a value lacking
                // Request.UserHostAddress or Address fails only at run time.
                dynamic ctx = request.Properties[HttpContext];
                if (ctx != null)
                {
                    var ip = ctx.Request.UserHostAddress;
                    ip = NormaliseLocalhost(ip);
                    return ip;
                }
            }


            if (request.Properties.ContainsKey(RemoteEndpointMessage))
            {
                dynamic remoteEndpoint = request.Properties[RemoteEndpointMessage];
                if (remoteEndpoint != null)
                {
                    string ipAddress = remoteEndpoint.Address;
                    ipAddress = NormaliseLocalhost(ipAddress);

                    return ipAddress;
                }
            }

            // Reached when neither property is present or both hold null.
            return null;
        }

        private static string NormaliseLocalhost(string ipAddress)
        {
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                return null;
            }

            // Only the exact string "::1" is mapped. Blank input has already become null, and
            // every other address is returned unchanged.
            if (ipAddress == "::1")
            {
                return "127.0.0.1";
            }

            return ipAddress;
        }

        public static string GetSessionToken(this HttpRequestMessage request)
        {
            // Takes the first cookie header that holds the authentication cookie name. No such
            // header, or an empty value, leaves the token null or blank, which throws below.
            var sessionToken = request.Headers.GetCookies(AppConstants.AuthenticationCookieName)?.FirstOrDefault()?[AppConstants.AuthenticationCookieName].Value;
            if (string.IsNullOrWhiteSpace(sessionToken))
            {
                throw new FrameworkException("No session token was provided");
            }

            return sessionToken;
        }

        public static Session GetSession(this HttpRequestMessage request)
        {
            if (request.Properties.TryGetValue(AppConstants.HttpMessageRequestSessionKey, out var sessionObject))
            {
                // A value of any other type under the key is treated like a missing session.
                if (sessionObject is Session)
                {
                    return sessionObject as Session;
                }
            }

            return null;
        }
    }
}
