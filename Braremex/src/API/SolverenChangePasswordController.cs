/*
 * Exposes a POST System/ChangePassword endpoint that passes the request body unchanged to the
 * injected change-password service and returns no content on success. Because the action carries
 * AllowAnonymous, SessionTokenHandler lets it through without looking for a session token.
 */
using System;
using System.Web.Http;
using Braremex.Application.Common.Accounting;
using Braremex.Domain.Constants;
using Braremex.Domain.Requests;

namespace Braremex.API
{
    [RoutePrefix("System")]
    public class SolverenChangePasswordController : ApiController
    {
        private readonly IChangePasswordService _changePasswordService;

        public SolverenChangePasswordController(IChangePasswordService changePasswordService)
        {
            _changePasswordService = changePasswordService ?? throw new ArgumentNullException(nameof(changePasswordService));
        }

        /// <summary>
        /// Requests changing the password for a specific user account.
        /// </summary>
        /// <param name="request">The request data.</param>
        [AllowAnonymous]
        [HttpPost]
        [Route("ChangePassword")]
        public void ChangePassword(ChangePasswordRequest request)
        {
            // Any exception the service throws reaches GlobalExceptionHandler, which picks the
            // status code from the exception's exact type.
            _changePasswordService.ChangePassword(request);
        }
    }
}
