/*
 * Declares calls that run SQL text with SqlClient parameters and return a scalar, a list built
 * from a reader, a row count or a DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Braremex.Data.Common
{
    /// <summary>
    /// Runs stored procedures by name on the company database.
    /// </summary>
    public interface ISqlExecutor
    {
        int? CommandTimeout { get; set; }

        T ExecuteScalar<T>(string sql, IEnumerable<SqlParameter> parameters);

        /// <summary>
        /// Here T must be a class and createFunc builds it from the reader.
        /// </summary>
        T ExecuteScalar<T>(string sql, IEnumerable<SqlParameter> parameters, Func<SqlDataReader, T> createFunc) where T : class;

        List<T> ExecuteToList<T>(string sql, IEnumerable<SqlParameter> parameters, Func<SqlDataReader, T> createFunc);

        int ExecuteQuery(string sql);

        int ExecuteQuery(string sql, IEnumerable<SqlParameter> parameters);

        DataTable ExecuteToDataTable(string sql);
    }
}
