/*
 * Runs stored procedures on one caller-supplied SQL Server connection, returning a scalar, mapped
 * objects, a row count, a DataTable or a DataSet. Every method treats sql as a procedure name,
 * attaches the given parameters and applies CommandTimeout if set. Every method except
 * ExecuteToDataSet opens the connection itself, which throws if it is already open, and closes it
 * afterwards even on failure, so calls on one executor must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Braremex.Data.Common;

namespace Braremex.Data
{
    public class SqlExecutor : ISqlExecutor
    {
        /// <summary>
        /// Not owned: never disposed here, only opened and closed.
        /// </summary>
        private readonly SqlConnection _connection;

        public SqlExecutor(SqlConnection connection)
        {
            _connection = connection ?? throw new ArgumentNullException("connection");
        }

        /// <summary>
        /// Seconds; when null, each command keeps SqlCommand's default of 30 seconds, and 0 means
        /// wait indefinitely.
        /// </summary>
        public int? CommandTimeout { get; set; }

        public T ExecuteScalar<T>(string sql)
        {
            // Passes null parameters, which the overload below skips.
            return ExecuteScalar<T>(sql, null);
        }

        public T ExecuteScalar<T>(string sql, IEnumerable<SqlParameter> parameters)
        {
            if (string.IsNullOrWhiteSpace(sql))
                throw new ArgumentException("sql cannot be empty", "sql");

            T result;

            using (var command = new SqlCommand(sql, _connection))
            {
                // The text is a procedure name, not SQL; parameters bind to the procedure's
                // parameters by name.
                command.CommandType = CommandType.StoredProcedure;

                // A SqlParameter can belong to only one command, so each call needs new parameter
                // objects; passing the same ones twice throws.
                if (parameters != null)
                    foreach (var parameter in parameters)
                        command.Parameters.Add(parameter);

                command.Connection.Open();
                try
                {
                    if (CommandTimeout.HasValue)
                        command.CommandTimeout = CommandTimeout.Value;

                    // Unboxes the first column of the first row: with no rows the value is null,
                    // and a SQL NULL arrives as DBNull.Value, so both fail for a non-nullable
                    // value-type T and DBNull fails for a nullable one too. Unboxing needs the
                    // exact type: an int column read as ExecuteScalar<long> throws
                    // InvalidCastException.
                    result = (T)command.ExecuteScalar();
                }
                finally
                {
                    // Runs even if the command throws, so the connection is closed for the
                    // next call.
                    command.Connection.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Like the scalar overload but maps the whole first row with createFunc instead of taking
        /// one value; T must be a reference type so null can mean no row.
        /// </summary>
        public T ExecuteScalar<T>(string sql, IEnumerable<SqlParameter> parameters, Func<SqlDataReader, T> createFunc)
            where T : class
        {
            if (string.IsNullOrWhiteSpace(sql))
                throw new ArgumentException("sql cannot be empty", "sql");
            if (createFunc == null) throw new ArgumentNullException("createFunc");

            T result;
            result = null;

            using (var command = new SqlCommand(sql, _connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                if (parameters != null)
                    foreach (var parameter in parameters)
                        command.Parameters.Add(parameter);

                command.Connection.Open();
                try
                {
                    if (CommandTimeout.HasValue)
                        command.CommandTimeout = CommandTimeout.Value;
                    using (var reader = command.ExecuteReader())
                    {
                        // Only the first row is mapped; without rows the result stays null.
                        if (reader.Read())
                        {
                            // createFunc reads the current row; the reader closes once this
                            // returns.
                            result = createFunc(reader);
                        }
                    }
                }
                finally
                {
                    command.Connection.Close();
                }
            }

            return result;
        }

        public List<T> ExecuteToList<T>(string sql, Func<SqlDataReader, T> createFunc)
        {
            return ExecuteToList(sql, null, createFunc);
        }

        public List<T> ExecuteToList<T>(string sql, IEnumerable<SqlParameter> parameters, Func<SqlDataReader, T> createFunc)
        {
            if (string.IsNullOrWhiteSpace(sql))
                throw new ArgumentException("sql cannot be empty", "sql");
            if (createFunc == null) throw new ArgumentNullException("createFunc");

            // Empty list, not null, when the procedure returns no rows.
            var result = new List<T>();

            using (var command = new SqlCommand(sql, _connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                if (parameters != null)
                    foreach (var parameter in parameters)
                        command.Parameters.Add(parameter);

                command.Connection.Open();
                try
                {
                    if (CommandTimeout.HasValue)
                        command.CommandTimeout = CommandTimeout.Value;
                    using (var reader = command.ExecuteReader())
                    {
                        // createFunc runs once per row in result order, with the reader already
                        // positioned on that row.
                        while (reader.Read())
                        {
                            var customModel = createFunc(reader);
                            result.Add(customModel);
                        }
                    }
                }
                finally
                {
                    command.Connection.Close();
                }
            }

            return result;
        }

        public int ExecuteQuery(string sql)
        {
            return ExecuteQuery(sql, null);
        }

        public int ExecuteQuery(string sql, IEnumerable<SqlParameter> parameters)
        {
            if (string.IsNullOrWhiteSpace(sql))
                throw new ArgumentException("sql cannot be empty", "sql");

            int rows;

            using (var command = new SqlCommand(sql, _connection))
            {
                command.CommandType = CommandType.StoredProcedure;

                if (parameters != null)
                    foreach (var parameter in parameters)
                        command.Parameters.Add(parameter);

                command.Connection.Open();
                try
                {
                    if (CommandTimeout.HasValue)
                        command.CommandTimeout = CommandTimeout.Value;

                    // Rows affected as the server reports them; -1 when the procedure sets NOCOUNT
                    // ON.
                    rows = command.ExecuteNonQuery();
                }
                finally
                {
                    command.Connection.Close();
                }
            }

            return rows;
        }

        public DataTable ExecuteToDataTable(string sql)
        {
            return ExecuteToDataTable(sql, null);
        }

        public DataTable ExecuteToDataTable(string sql, IEnumerable<SqlParameter> parameters)
        {
            if (string.IsNullOrWhiteSpace(sql))
                throw new ArgumentException("sql cannot be empty", "sql");

            var result = new DataTable();

            using (var command = new SqlCommand(sql, _connection))
            {
                command.CommandType = CommandType.StoredProcedure;

                if (parameters != null)
                    foreach (var parameter in parameters)
                        command.Parameters.Add(parameter);

                command.Connection.Open();
                try
                {
                    if (CommandTimeout.HasValue)
                        command.CommandTimeout = CommandTimeout.Value;

                    using (var reader = command.ExecuteReader())
                    {
                        // Load reads the first result set into the table's columns and rows.
                        result.Load(reader);
                    }
                }
                finally
                {
                    command.Connection.Close();
                }
            }

            return result;
        }

        public DataSet ExecuteToDataSet(string sql)
        {
            return ExecuteToDataSet(sql, null);
        }

        public DataSet ExecuteToDataSet(string sql, IEnumerable<SqlParameter> parameters)
        {
            if (string.IsNullOrWhiteSpace(sql))
                throw new ArgumentException("sql cannot be empty", "sql");

            var result = new DataSet();

            using (var command = new SqlCommand(sql, _connection))
            using (var adapter = new SqlDataAdapter())
            {
                command.CommandType = CommandType.StoredProcedure;

                if (parameters != null)
                    foreach (var parameter in parameters)
                        command.Parameters.Add(parameter);
                // Set before Fill runs, since the adapter executes the command then.
                if (CommandTimeout.HasValue)
                    command.CommandTimeout = CommandTimeout.Value;

                // Fill opens the connection if it is closed and returns it to closed afterwards,
                // so no explicit Open is needed; an already open connection is left open.
                adapter.SelectCommand = command;
                // Each result set becomes one table, named Table, Table1 and so on.
                adapter.Fill(result);
            }

            return result;
        }
    }
}
