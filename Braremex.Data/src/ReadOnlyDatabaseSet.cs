/*
 * Read-only wrapper over the context's set for T. The LINQ members forward to that set, so queries
 * composed on the wrapper are translated by Entity Framework's provider; key lookup, raw SQL and
 * untracked queries are added on top. The context and set are protected so the writable subclass
 * shares them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Braremex.Data.Common;

namespace Braremex.Data
{
    public class ReadOnlyDatabaseSet<T> : IReadOnlyDatabaseSet<T> where T : class
    {
        protected readonly DbContext Context;
        protected readonly IDbSet<T> ImplementationSet;

        public ReadOnlyDatabaseSet(DbContext context)
        {
            if (context == null) { throw new ArgumentNullException("context"); }

            Context = context;
            ImplementationSet = context.Set<T>();
        }

        public Expression Expression => ImplementationSet.Expression;
        public Type ElementType => ImplementationSet.ElementType;
        public IQueryProvider Provider => ImplementationSet.Provider;
        public ObservableCollection<T> Local => ImplementationSet.Local;

        public IEnumerator<T> GetEnumerator() => ImplementationSet.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Checks entities the context already tracks before querying; null when no row matches.
        /// </summary>
        public T GetByKey(params object[] keyValues)
        {
            return ImplementationSet.Find(keyValues);
        }

        public IQueryable<T> AsQueryable()
        {
            return ImplementationSet.AsQueryable();
        }

        public IQueryable<T> SqlQuery(string query, params object[] parameters)
        {
            // Raw SQL exists only on the concrete DbSet, so any other IDbSet makes this throw.
            var set = ImplementationSet as DbSet<T>;
            if (set == null)
            {
                throw new InvalidOperationException("Unable to query this database set.");
            }

            return set.SqlQuery(query, parameters).AsQueryable();
        }

        public IQueryable<T> AsNoTracking()
        {
            // Untracked: results skip Local and edits to them are not saved.
            return ImplementationSet.AsNoTracking();
        }
    }
}
