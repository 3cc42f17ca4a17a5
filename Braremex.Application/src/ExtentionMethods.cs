/*
 * Extension methods that build a SQL connection and a property map from a session, and that
 * filter, order and page queries from LoadOptions using dynamic LINQ text. They also validate a
 * filter against an entity type and provide string truncation and distinct-by-key.
 */
using Braremex.Domain;
using MELRETIXNetObjects;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Dynamic.Core;

namespace Braremex.Application
{
    public static class ExtentionMethods
    {
        public static SqlConnection GenerateSqlConnection(this IPSFSession session)
        {
            // The connection string comes from this call with the server name; the database and
            // MARS are then set on the builder.
            var builder = new SqlConnectionStringBuilder(MELRETIXNetSystem.Reserved2(5530209, session.ServerName, 6686753))
            {
                InitialCatalog = session.ActiveDatabase,
                MultipleActiveResultSets = true
            };

            return new SqlConnection(builder.ToString());
        }

        public static Dictionary<string, object> Properties(this IPSFSession session)
        {
            return new Dictionary<string, object>
            {
                { "USERID", session.UserId },
                { "USERGROUP", session.UserGroup },
                { "SERVER", session.ServerName },
                { "DATABASE", session.ActiveDatabase },
                { "COMPANY", session.Company }
            };
        }
        
        public static IQueryable<T> ApplyLoadOptions<T>(this IQueryable<T> queryable, LoadOptions loadOptions)
        {
            if (loadOptions == null) { return queryable; }

            // Order matters: filtering first, then ordering, then Skip/Take, so paging applies to
            // the filtered, sorted rows.
            queryable = queryable.ApplyFilter(loadOptions);
            queryable = queryable.ApplyOrder(loadOptions);
            queryable = queryable.ApplyPagination(loadOptions);

            return queryable;
        }
        
        public static IQueryable<T> ApplyFilter<T>(this IQueryable<T> queryable, LoadOptions loadOptions)
        {
            if (loadOptions == null) { return queryable; }

            if (!String.IsNullOrWhiteSpace(loadOptions.Filter))
            {
                queryable = queryable.Where(loadOptions.Filter);
            }

            return queryable;
        }
        
        public static IQueryable<T> ApplyOrder<T>(this IQueryable<T> queryable, LoadOptions loadOptions)
        {
            if (loadOptions == null) { return queryable; }

            if (String.IsNullOrWhiteSpace(loadOptions.Order))
            {
                // This writes the default back into the caller's LoadOptions, so the same object
                // shows Order "1" afterwards.
                loadOptions.Order = "1";
            }
            
            queryable = queryable.OrderBy(loadOptions.Order);

            return queryable;
        }
        
        public static IQueryable<T> ApplyPagination<T>(this IQueryable<T> queryable, LoadOptions loadOptions)
        {
            if (loadOptions == null) { return queryable; }

            // Zero or negative Offset and Limit are ignored, so Limit 0 means no limit.
            if (loadOptions.Offset > 0)
            {
                queryable = queryable.Skip(loadOptions.Offset);
            }
            if (loadOptions.Limit > 0)
            {
                queryable = queryable.Take(loadOptions.Limit);
            }

            return queryable;
        }
        
        public static void ValidateFor<T>(this LoadOptions loadOptions)
        {
            if (!String.IsNullOrWhiteSpace(loadOptions.Filter))
            {
                try
                {
                    // Parses the filter as a T-to-bool lambda without running it, so a malformed
                    // filter fails here instead of during the query.
                    DynamicExpressionParser.ParseLambda(typeof(T), typeof(bool), loadOptions.Filter, null);
                }
                catch (Exception ex)
                {
                    throw new Domain.Exceptions.FrameworkException($"The load options provided are invalid.", ex);
                }
            }
        }
        
        public static string Truncate(this string value, int maxChars)
        {
            // "abcdef".Truncate(3) gives "abc"; strings no longer than maxChars come back
            // unchanged.
            return value.Length <= maxChars ? value : value.Substring(0, maxChars);
        }

        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> seenKeys = new HashSet<TKey>();

            foreach (TSource element in source)
            {
                // HashSet.Add returns false for a key already seen, so only the first element per
                // key is yielded. Evaluation is lazy, one element at a time.
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
