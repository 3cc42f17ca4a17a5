/*
 * Wraps a required connection string and reports the server it names.
 */
using Braremex.Domain.Common;
using System;
using System.Data.SqlClient;

namespace Braremex.Domain
{
    public class ConnectionStringWrapper : IConnectionStringWrapper
    {
        public ConnectionStringWrapper(string connectionString)
        {
            // Empty and whitespace strings are rejected as well as null, and all of them throw
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new ArgumentNullException(nameof(connectionString));
            }

            ConnectionString = connectionString;
        }

        public string ConnectionString { get; }

        public string GetServer()
        {
            // The string is parsed again on each call, and a malformed string makes the builder
            // throw.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConnectionString);
            var result = builder.DataSource;
            if (result == ".")
            {
                // The local shorthand "." is replaced by this machine's name.
                result = Environment.MachineName;
            }
            return result;
        }
    }
}
