using System;
using System.Net.Http;
using System.Web.Http;
using Braremex.Application.Common;
using Braremex.Domain;
using Braremex.Domain.Constants;

namespace Braremex.API
{
    /// <summary>
    /// Login and change password are anonymous, while Logout and VerifySessionToken need a verified
    /// session from SessionTokenHandler.
    /// </summary>
    [RoutePrefix("Authentication")]
    public class SolverenAuthenticationController : ApiController
    {
        private readonly ISessionService _sessionService;

        public SolverenAuthenticationController(ISessionService sessionService)
        {
            _sessionService = sessionService ?? throw new ArgumentNullException(nameof(sessionService));
        }

        /// <summary>
        /// Username and password login.
        /// </summary>
        /// <param name="authenticationRequest">The authentication request.</param>
        /// <returns>Session token ID.</returns>
        [HttpPost]
        [AllowAnonymous]
        [Route("Login")]
        public string Login(AuthenticationRequest authenticationRequest)
        {
            // Retrieves the IP address of the caller, IPv6 or IPv4.
            authenticationRequest.IpAddress = Request.GetClientIpAddress();

            // The server reads the IP itself, so any IP the client puts in the body is
            // overwritten. Session checks later compare against this IP.
            return _sessionService.Login(authenticationRequest);
        }

        /// <summary>
        /// Logout an active session given the session ID.
        /// </summary>
        [HttpGet]
        [Route("Logout")]
        public void Logout()
        {
            // The session has already been verified by SessionTokenHandler by the time this runs.
            var sessionId = Request.GetSessionToken();

            _sessionService.InvalidateSession(sessionId);
        }

        /// <summary>
        /// Verifies that the session is still valid.
        /// </summary>
        [HttpGet]
        [Route("VerifySessionToken")]
        public void VerifySession()
        {
            // The handler already ran this check, so a bad token fails there with 401 before this
            // point.
            var token = Request.GetSessionToken();
            _sessionService.VerifySession(token, Request.GetClientIpAddress());
        }
    }
}
