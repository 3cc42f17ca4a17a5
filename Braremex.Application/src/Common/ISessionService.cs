using System.Collections.Generic;
using Braremex.Domain;
using Braremex.Domain.Requests;

namespace Braremex.Application.Common
{
    /// <summary>
    /// Contract of SessionService: holds all login sessions in memory for this instance.
    /// </summary>
    public interface ISessionService
    {
        Session GetSession(string sessionToken);
        Session ChangeConnection(string sessionToken, ChangeConnectionRequest request);
        List<Session> GetActiveSessions(string sessionToken);
        void InvalidateUser(string sessionToken, string userId);
        string Login(AuthenticationRequest request);
        void InvalidateSession(string sessionToken);
        void VerifySession(string sessionToken, string ipAddress);
    }
}
