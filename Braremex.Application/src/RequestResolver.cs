/*
 * Resolves services from the dependency resolver for a request, feeding in values tied to the
 * user's session. With a session, it builds four constructor arguments: the Session itself, a
 * connection string aimed at the session's database, a SqlConnection factory and an IPSFSession. A
 * requested type that matches one of these is answered straight from the list. Any other type is
 * resolved with the list supplied as constructor arguments.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;

using Braremex.Domain;
using Braremex.Domain.Common;

using MELRETIX.DependencyResolver.Interfaces;
using MELRETIX.DependencyResolver.Models;

using MELRETIXNetObjects;

namespace Braremex.Application
{
    using System.Collections.Generic;

    using Common;

    [ExcludeFromCodeCoverage]
    public class RequestResolver : IRequestResolver
    {
        private readonly IDependencyResolver _dependencyResolver;

        public RequestResolver(IDependencyResolver dependencyResolver)
        {
            _dependencyResolver = dependencyResolver ?? throw new ArgumentNullException("dependencyResolver");
        }

        public T LocateForRequest<T>(HttpRequestMessage request, Session session)
        {
            return (T)LocateForRequest(typeof(T), request, session);
        }

        public object LocateForRequest(Type type, HttpRequestMessage request, Session session)
        {
            // Without a session no session-scoped arguments exist, so the type resolves with the
            // resolver's defaults only.
            if (session == null)
            {
                return _dependencyResolver.Resolve(type);
            }

            List<IConstructorArgument> parameters = GetSessionSpecificParameters(session);

            // SingleOrDefault cannot find two matches because the list is deduplicated by type.
            // Asking for SqlConnection, for example, runs its factory and returns a new connection
            // that the caller must dispose.
            IConstructorArgument specificParameter = parameters.SingleOrDefault(x => x.ArgumentType == type);
            if (specificParameter != null)
            {
                if (!specificParameter.HasInstance)
                {
                    return specificParameter.ResolveFunction();
                }

                return specificParameter.Instance;
            }

            return _dependencyResolver.Resolve(type, parameters.ToArray());
        }

        public List<IConstructorArgument> GetSessionSpecificParameters(Session session)
        {
            return GetSessionSpecificParameters(session, null);
        }

        public List<IConstructorArgument> GetSessionSpecificParameters(Session session, object existingMelretixSession)
        {
            string connectionString = CreateConnectionStringFromSession(session);

            // The session object is made here, not inside the lambda, so every resolve against
            // this list gets the same instance.
            object melretixSession = existingMelretixSession ?? GenerateMelretixNetSession(session);

            List<IConstructorArgument> parameters = new List<IConstructorArgument>
            {
                new ConstructorArgument(typeof(Session), session),
                new ConstructorArgument("connectionString", typeof(string), connectionString),
                new ConstructorArgument(typeof(SqlConnection), () => new SqlConnection(connectionString)),
                new ConstructorArgument(typeof(IPSFSession), () => melretixSession)
            };

            return parameters.DistinctBy(x => x.ArgumentType).ToList();
        }

        private string CreateConnectionStringFromSession(Session session)
        {
            string connectionString = _dependencyResolver.Resolve<IConnectionStringWrapper>().ConnectionString;

            // Only the catalog changes: a base of "Server=S;Database=A" with session database B
            // becomes "Data Source=S;Initial Catalog=B".
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString)
            {
                InitialCatalog = session.Database
            };

            return builder.ToString();
        }

        private IPSFSession GenerateMelretixNetSession(Session session)
        {
            return (IPSFSession) _dependencyResolver.Resolve<IMelretixNetSessionGenerator>().GenerateSession(session);
        }
    }
}
