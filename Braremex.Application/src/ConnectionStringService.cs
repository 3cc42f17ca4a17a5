/*
 * Builds a database connection string for a given server by passing the server name, between the
 * constants AppConstants.Magic2 and AppConstants.Magic3, to the injected IPSFNetSystem's Reserved2
 * call.
 */
using Braremex.Domain.Constants;
using Braremex.Domain.Exceptions;

namespace Braremex.Application
{
    using Common;

    public class ConnectionStringService : IConnectionStringService
    {
        private readonly IPSFNetSystem _melretixNetSystem;

        public ConnectionStringService(IPSFNetSystem melretixNetSystem)
        {
            _melretixNetSystem = melretixNetSystem;
        }

        public string CreateConnectionString(string serverName)
        {
            if (string.IsNullOrWhiteSpace(serverName))
            {
                throw new EmptyArgumentException("serverName");
            }

            string connectionString = _melretixNetSystem.Reserved2(AppConstants.Magic2, serverName, AppConstants.Magic3);
            // A null, empty or whitespace-only result counts as failure and becomes a
            // FrameworkException instead of being returned.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new FrameworkException("Failed to create connection string.");
            }

            return connectionString;
        }
    }
}
