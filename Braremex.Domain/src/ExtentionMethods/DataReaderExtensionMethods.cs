/*
 * Reads SQL query results into typed lists and single values, turning database nulls into default
 * values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Braremex.Domain.ExtentionMethods
{
    public static class DataReaderExtensionMethods
    {
        /// <summary>
        /// Calls the function once per row until Read returns false. The reader is left exhausted
        /// and is not closed here.
        /// </summary>
        public static List<T> ToList<T>(this SqlDataReader reader, Func<SqlDataReader, T> createItemFunction)
        {
            var result = new List<T>();
            while (reader.Read())
            {
                var item = createItemFunction(reader);
                result.Add(item);
            }
            return result;
        }

        public static T GetValue<T>(this IDataRecord record, string columnName)
        {
            // GetOrdinal throws if the name matches no column.
            var index = record.GetOrdinal(columnName);
            return GetValue<T>(record, index);
        }

        /// <summary>
        /// A null column gives default(T), such as 0 for int or null for string. Any other value is
        /// unboxed directly, so T must match the column type exactly; for example, an int column
        /// read as long throws InvalidCastException.
        /// </summary>
        public static T GetValue<T>(this IDataRecord record, int index)
        {
            if (!record.IsDBNull(index))
            {
                return (T)record[index];
            }

            return default(T);
        }
    }
}
