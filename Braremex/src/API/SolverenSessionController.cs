/*
 * Exposes the caller's session under the Session prefix. Every action first reads the session
 * token from the request, then hands it to an injected session service together with any body or
 * route value. The actions read the session, switch its connection, list active sessions, and
 * invalidate another user's session.
 */
using Braremex.Application.Common;
using Braremex.Domain;
using Braremex.Domain.Requests;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

namespace Braremex.API
{
  [RoutePrefix("Session")]
  public class SolverenSessionController : ApiController
  {
    private readonly ISessionService _sessionService;

    public SolverenSessionController(ISessionService sessionService)
    {
      _sessionService = sessionService ?? throw new ArgumentNullException(nameof(sessionService));
    }

    [HttpGet]
    [Route("Info")]
    public Session GetSession()
    {
      var sessionToken = Request.GetSessionToken();
      return _sessionService.GetSession(sessionToken);
    }

    [HttpPost]
    [Route("ChangeConnection")]
    public Session ChangeConnection(ChangeConnectionRequest request)
    {
      var sessionToken = Request.GetSessionToken();
      return _sessionService.ChangeConnection(sessionToken, request);
    }

    [HttpGet]
    [Route("GetActiveUsers")]
    public List<Session> GetActiveSessions()
    {
      return _sessionService.GetActiveSessions(Request.GetSessionToken());
    }

    [HttpGet]
    [Route("InvalidateUserSession/{userId}")]
    public void InvalidateUserSession(string userId)
    {
      // The userId segment has no default. Even so, a null or empty value is refused here with
      // ArgumentNullException before the service is reached.
      if (string.IsNullOrEmpty(userId))
      {
        throw new ArgumentNullException(nameof(userId));
      }

      _sessionService.InvalidateUser(Request.GetSessionToken(), userId);
    }
  }
}
