// Stand-in for the legacy MELRETIXNetObjects engine: SQL statement builder and data-access layer. The SQL
// runs through System.Data.SqlClient on the connection string of the session's server (Reserved2).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace MELRETIXNetObjects
{
    public class MelretixSqlHelper : IDisposable
    {
        public enum TypeOfStatement { Select }

        private readonly List<string> _fields = new List<string>();
        private readonly List<string> _tables = new List<string>();
        private TypeOfStatement? _statement;

        /// <summary>The database the statement runs in ("PSFSYSTEM" is the system database).</summary>
        public MelretixSqlHelper(string databaseKey)
        {
            DatabaseKey = databaseKey ?? string.Empty;
        }

        internal string DatabaseKey { get; }

        public void AddStatement(TypeOfStatement type) => _statement = type;

        public void AddField(string field) => _fields.Add(field);

        public void AddTable(string table) => _tables.Add(table);

        public override string ToString()
        {
            if (_statement != TypeOfStatement.Select || _tables.Count == 0)
                throw new MelretixExceptionBase("The statement needs a type and a table.");
            var fields = _fields.Count == 0 ? "*" : string.Join(", ", _fields);
            return $"SELECT {fields} FROM {string.Join(", ", _tables)}";
        }

        public void Dispose()
        {
        }
    }

    public class MELRETIXNetDal : IDisposable
    {
        private IPSFSession _session;

        public void SetSession(IPSFSession session) => _session = session ?? throw new ArgumentNullException(nameof(session));

        /// <summary>Runs the statement in its database; the reader closes the connection when it is disposed.</summary>
        public SqlDataReader GetDatareader(MelretixSqlHelper sql)
        {
            var connection = Open(sql.DatabaseKey);
            try
            {
                using (var command = new SqlCommand(sql.ToString(), connection))
                    return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        /// <summary>Runs a stored procedure in the session's company database. The flag is not used.</summary>
        public void ExecSP(string storedProcedure, bool flag, params SqlParameter[] parameters)
        {
            using (var connection = Open(RequireSession().ActiveDatabase))
            using (var command = new SqlCommand(storedProcedure, connection) { CommandType = CommandType.StoredProcedure })
            {
                command.Parameters.AddRange(parameters ?? new SqlParameter[0]);
                command.ExecuteNonQuery();
            }
        }

        internal SqlConnection Open(string database) => Open(RequireSession().ServerName, database);

        /// <summary>An open connection to a database of the server ("PSFSYSTEM" is the system database).</summary>
        internal static SqlConnection Open(string server, string database)
        {
            var builder = new SqlConnectionStringBuilder(MELRETIXNetSystem.ConnectionString(server));
            if (!string.IsNullOrEmpty(database))
                builder.InitialCatalog = string.Equals(database, "PSFSYSTEM", StringComparison.OrdinalIgnoreCase) ? LegacyData.SystemDatabase : database;
            var connection = new SqlConnection(builder.ConnectionString);
            connection.Open();
            return connection;
        }

        private IPSFSession RequireSession() => _session ?? throw new MelretixExceptionBase("MELRETIXNetDal has no session: call SetSession first.");

        public void Dispose()
        {
        }
    }
}
