/*
 * Maps every row of a DataTable to an item through a caller-supplied function, in row order.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Braremex.Domain.ExtentionMethods
{
    public static class DataRowExtensionMethods
    {
        public static List<T> ToList<T>(this DataTable dataTable, Func<DataRow, T> createItemFunction)
        {
            var result = new List<T>();
            // Rows yields untyped objects, so each one is cast to DataRow before the call.
            foreach (var row in dataTable.Rows)
            {
                result.Add(createItemFunction((DataRow)row));
            }
            return result;
        }
    }
}
