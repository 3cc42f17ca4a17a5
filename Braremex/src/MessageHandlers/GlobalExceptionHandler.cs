/*
 * Turns any unhandled exception into an HTTP response whose status depends on the exception type,
 * after logging it. This includes the UnauthorisedException thrown by the session and licence
 * handlers. Apart from the expired-password case, the exception message alone becomes the body.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http.ExceptionHandling;
using System.Web.Http.Results;
using Braremex.Common;
using Braremex.Domain.Exceptions;

namespace Braremex.MessageHandlers
{
    public class GlobalExceptionHandler : ExceptionHandler
    {
        private readonly Log _log = Log.CreateFor<GlobalExceptionHandler>();

        public override void Handle(ExceptionHandlerContext context)
        {
            _log.Error(context.Exception);

            var exceptionType = context.Exception.GetType();
            HttpResponseMessage responseMessage;

            // Types are compared exactly rather than with is, so a subclass of any listed
            // exception, or a plain ArgumentException, falls through to 500.
            if (exceptionType == typeof(ArgumentNullException) || exceptionType == typeof(EmptyArgumentException))
            {
                responseMessage = context.Request.CreateResponse(HttpStatusCode.BadRequest, context.Exception.Message);
            }
            else if (exceptionType == typeof(ExpiredCredentialsException))
            {
                // Still a 400, but the object body with PasswordExpired set to true lets a client
                // tell an expired password apart from other bad requests.
                responseMessage = context.Request.CreateResponse(HttpStatusCode.BadRequest, 
                                             new { PasswordExpired = true, Message = context.Exception.Message });
            }
            else if (exceptionType == typeof(UnauthorisedException))
            {
                responseMessage = context.Request.CreateResponse(HttpStatusCode.Unauthorized, context.Exception.Message);
            }
            else
            {
                responseMessage = context.Request.CreateResponse(HttpStatusCode.InternalServerError, context.Exception.Message);
            }

            context.Result = new ResponseMessageResult(responseMessage);
        }
    }
}
