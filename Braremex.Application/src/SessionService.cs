/*
 * Keeps an in-memory list of logged-in user sessions, each found by an opaque token. Login checks
 * credentials through IPSFNetSystem, opens a MELRETIXNetSession to read the user's details, then
 * stores a new Session and returns its token. The other public methods look a session up by token
 * first and throw when it is unknown. Tokens use a sliding expiry that VerifySession extends, and
 * a login drops earlier sessions stored under the same username. All access to the list goes
 * through one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Braremex.Domain;
using Braremex.Domain.Common;
using Braremex.Domain.Constants;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Requests;
using FrameworkException = Braremex.Domain.Exceptions.FrameworkException;

namespace Braremex.Application
{
    using Common;

    using Log = Braremex.Common.Log;

    public class SessionService : ISessionService
    {
        /// <summary>
        /// Guards _sessions, since a List is not safe for concurrent use. Monitor locks are
        /// re-entrant, so the helpers may lock again inside GenerateNewSessionToken's lock.
        /// </summary>
        private readonly object _syncObject = new object();
        private readonly List<Session> _sessions = new List<Session>();
        private readonly IConnectionStringWrapper _connectionStringWrapper;
        private readonly IPSFNetSystem _melretixNetSystem;
        /// <summary>
        /// Minutes a token lives after creation or after its last successful verification.
        /// </summary>
        private readonly int _sessionTokenTimeout = 20;
        private readonly Log _log = Log.CreateFor<SessionService>();

        public SessionService(IConnectionStringWrapper connectionStringWrapper, IPSFNetSystem melretixNetSystem)
        {
            _connectionStringWrapper = connectionStringWrapper ?? throw new ArgumentNullException("connectionStringWrapper");
            _melretixNetSystem = melretixNetSystem ?? throw new ArgumentNullException("melretixNetSystem");
        }
        
        /// <summary>
        /// Each required field is checked for null or whitespace in turn, and the first blank one
        /// throws EmptyArgumentException naming it.
        /// </summary>
        public string Login(AuthenticationRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            if (string.IsNullOrWhiteSpace(request.Username))
            {
                throw new EmptyArgumentException("Username");
            }
            if (string.IsNullOrWhiteSpace(request.Password))
            {
                throw new EmptyArgumentException("Password");
            }
            if (string.IsNullOrWhiteSpace(request.Database))
            {
                throw new EmptyArgumentException("Database");
            }
            if (string.IsNullOrWhiteSpace(request.Company))
            {
                throw new EmptyArgumentException("Company");
            }
            if (string.IsNullOrWhiteSpace(request.IpAddress))
            {
                throw new EmptyArgumentException("IpAddress");
            }
            
            // The server always comes from configuration, overwriting any value in the request,
            // and the text fields are upper-cased in place on the caller's object.
            request.Server = _connectionStringWrapper.GetServer();
            request.Company = request.Company.ToUpper();
            request.Database = request.Database.ToUpper();
            request.Username = request.Username.ToUpper();

            _log.Info("Login attempt", request.Properties);

            try
            {
                _log.Info("Attempting to authenticate user '" + request.Username + "' on server '" + request.Server + "'");
                int result = _melretixNetSystem.ValidateUserPassword(request.Server, request.Username, request.Password);
                // A result of -1 means expired credentials and 0 means invalid ones; any other
                // result is taken as success.
                switch (result)
                {
                    case -1:
                        throw new Domain.Exceptions.ExpiredCredentialsException();
                    case 0:
                        throw new Domain.Exceptions.InvalidCredentialsException();
                }

                // The session is disposed at the end of this block, so GenerateNewSessionToken
                // copies the fields it needs before then.
                using (MELRETIXNetObjects.MELRETIXNetSession melretixNetSession = new MELRETIXNetObjects.MELRETIXNetSession())
                {
                    melretixNetSession.Initialise(AppConstants.MelretixApplicationName, request.Username, request.Company, request.Server, request.Database, 5264198);

                    if (!melretixNetSession.IsInitialised)
                    {
                        throw new FrameworkException("Unable to initialise a session with the details provided.");
                    }

                    _log.Info("User successfully authenticated.");
                    return GenerateNewSessionToken(request, melretixNetSession);
                }
            }
            catch (MELRETIXNetObjects.MelretixExceptionBase e)
            {
                // Only MELRETIX library exceptions are logged and wrapped here; exceptions of
                // other types propagate unchanged.
                _log.Error(e, request.Properties);
                throw new FrameworkException(e.Message, e);
            }
        }

        /// <summary>
        /// Returns the stored instance, not a copy, and does not check expiry; callers that change
        /// it change the stored session.
        /// </summary>
        public Session GetSession(string sessionToken)
        {
            if (string.IsNullOrWhiteSpace(sessionToken))
            {
                throw new EmptyArgumentException("sessionToken");
            }

            lock (_syncObject)
            {
                Session session = _sessions.FirstOrDefault(s => s.Token == sessionToken);
                if (session == null)
                {
                    throw new FrameworkException("Unable to locate a session with the specified token.");
                }

                return session;
            }
        }

        public Session ChangeConnection(string sessionToken, ChangeConnectionRequest request)
        {
            if (string.IsNullOrWhiteSpace(sessionToken))
            {
                throw new EmptyArgumentException("sessionToken");
            }
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            Session session = GetSession(sessionToken);
            // Access is checked with the session's user group against the requested database and
            // company before either field changes.
            if (!CanAccessCompany(_connectionStringWrapper.GetServer(), request.Database, request.CompanyCode, session.UserGroup))
            {
                throw new FrameworkException("You do not have access to the company '" + request.CompanyCode + "' in database '" + request.Database + "'");
            }

            // The change lands on the stored session, so connection strings that RequestResolver
            // builds afterwards target the new database.
            session.Database = request.Database;
            session.CompanyCode = request.CompanyCode;

            return session;
        }

        /// <summary>
        /// Checks run in order: missing token, expiry, then IP address. For example, a session
        /// expiring at 10:20 and verified from its own IP at 10:15 moves to 10:35; from another IP
        /// it throws and keeps 10:20.
        /// </summary>
        public void VerifySession(string sessionToken, string ipAddress)
        {
            if (string.IsNullOrWhiteSpace(sessionToken))
            {
                throw new EmptyArgumentException("sessionToken");
            }
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                throw new EmptyArgumentException("ipAddress");
            }

            Session session = GetSession(sessionToken);

            if (session.Expires <= DateTime.Now)
            {
                // Expired sessions, this one included, are purged before throwing, so the same
                // token then fails as unknown.
                ClearExpiredSessionTokens();
                throw new FrameworkException("Your session token has expired.");
            }

            ClearExpiredSessionTokens();

            if (session.IpAddress != ipAddress)
            {
                throw new FrameworkException("Your session token is not valid for this IP address.");
            }

            session.Expires = DateTime.Now.AddMinutes(_sessionTokenTimeout);
        }

        /// <summary>
        /// Throws for an unknown token, so invalidating the same token twice fails the second time.
        /// </summary>
        public void InvalidateSession(string sessionToken)
        {
            if (string.IsNullOrWhiteSpace(sessionToken))
            {
                throw new EmptyArgumentException("sessionToken");
            }

            Session session = GetSession(sessionToken);
            lock (_syncObject)
            {
                _sessions.Remove(session);
            }

            _log.Info("Session removed", session.Properties);
        }

        public List<Session> GetActiveSessions(string sessionToken)
        {
            if (string.IsNullOrWhiteSpace(sessionToken))
            {
                throw new EmptyArgumentException("sessionToken");
            }

            Session session = GetSession(sessionToken);

            if (!session.IsAdminUser && !session.IsSuperUser)
            {
                throw new FrameworkException("This functionality is only available for admins and super users");
            }

            lock (_syncObject)
            {
                // The copies leave out Token, Server and UserTitle, so the tokens of other users
                // are not returned. Only unexpired sessions in the caller's database are listed,
                // the caller's own included.
                return _sessions
                    .Where(x => x.Database == session.Database)
                    .Where(x => x.Expires > DateTime.Now)
                    .Select(x => new Session
                        {
                            CompanyCode = x.CompanyCode,
                            IpAddress = x.IpAddress,
                            Database = x.Database,
                            UserId = x.UserId,
                            UserGroup = x.UserGroup,
                            IsSuperUser = x.IsSuperUser,
                            IsAdminUser = x.IsAdminUser,
                            Created = x.Created,
                            Expires = x.Expires,
                    })
                    .ToList();
            }
        }

        /// <summary>
        /// Removes every session whose UserId equals userId by exact, case-sensitive comparison,
        /// which may include the caller's own; finding no match is not an error.
        /// </summary>
        public void InvalidateUser(string sessionToken, string userId)
        {
            if (string.IsNullOrWhiteSpace(sessionToken))
            {
                throw new EmptyArgumentException("sessionToken");
            }
            if (string.IsNullOrWhiteSpace(userId))
            {
                throw new EmptyArgumentException("userId");
            }

            Session session = GetSession(sessionToken);

            if (!session.IsAdminUser && !session.IsSuperUser)
            {
                throw new FrameworkException("This functionality is only available for admins and super users");
            }

            ClearExistingTokensForUser(userId);
        }

        /// <summary>
        /// Each argument must be non-blank, so a session without a user group cannot change its
        /// connection.
        /// </summary>
        private bool CanAccessCompany(string server, string database, string companyCode, string userGroup)
        {
            if (string.IsNullOrWhiteSpace(server))
            {
                throw new EmptyArgumentException("server");
            }
            if (string.IsNullOrWhiteSpace(database))
            {
                throw new EmptyArgumentException("database");
            }
            if (string.IsNullOrWhiteSpace(companyCode))
            {
                throw new EmptyArgumentException("companyCode");
            }
            if (string.IsNullOrWhiteSpace(userGroup))
            {
                throw new EmptyArgumentException("userGroup");
            }

            MELRETIXNetObjects.MELRETIXNetSystem.PSFALLOWED_ACCESS access = MELRETIXNetObjects.MELRETIXNetSystem.GetAllowedAccess(server, database, AppConstants.MelretixApplicationName, userGroup, companyCode);
            // Any access level other than none or unknown/not found counts as allowed.
            return access != MELRETIXNetObjects.MELRETIXNetSystem.PSFALLOWED_ACCESS.MelretixAccessNone
                && access != MELRETIXNetObjects.MELRETIXNetSystem.PSFALLOWED_ACCESS.MelretixAccessUnknownNotFound;
        }
        
        private string GenerateNewSessionToken(AuthenticationRequest authenticationRequest, MELRETIXNetObjects.IPSFSession melretixNetSession)
        {
            // Two GUID strings joined give a 72-character token, 36 characters each with hyphens.
            Session session = new Session
            {
                Token = Guid.NewGuid().ToString() + Guid.NewGuid().ToString(),
                Created = DateTime.Now,
                Expires = DateTime.Now.AddMinutes(_sessionTokenTimeout),
                Server = _connectionStringWrapper.GetServer(),
                UserId = melretixNetSession.UserId,
                UserGroup = melretixNetSession.UserGroup,
                UserTitle = melretixNetSession.UserTitle,
                Database = melretixNetSession.ActiveDatabase,
                CompanyCode = melretixNetSession.Company,
                IpAddress = authenticationRequest.IpAddress,
                IsAdminUser = melretixNetSession.UserIsInAdminGroup,
                IsSuperUser = melretixNetSession.IsSuperUser
            };
            
            _log.Info("New session created", session.Properties);

            // Purging, removing earlier sessions stored under the request's upper-cased username,
            // and adding the new one all run under one lock, so no other call sees the list
            // between those steps.
            lock (_syncObject)
            {
                ClearExpiredSessionTokens();
                ClearExistingTokensForUser(authenticationRequest.Username);
                _sessions.Add(session);
            }

            return session.Token;
        }

        private void ClearExistingTokensForUser(string userId)
        {
            lock (_syncObject)
            {
                _sessions.RemoveAll(s => s.UserId == userId);
            }
        }

        private void ClearExpiredSessionTokens()
        {
            lock (_syncObject)
            {
                // A session whose Expires equals the current time counts as expired, the same
                // boundary VerifySession uses.
                _sessions.RemoveAll(s => s.Expires <= DateTime.Now);
            }
        }
    }
}
