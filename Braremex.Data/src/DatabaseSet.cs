/*
 * Adds add, remove and update to the read-only set wrapper for T.
 */
using System.Data.Entity;
using Braremex.Data.Common;
using Braremex.Domain.Common;

namespace Braremex.Data
{
    public class DatabaseSet<T> : ReadOnlyDatabaseSet<T>, IDatabaseSet<T> where T : class
    {
        public DatabaseSet(DbContext context) : base(context)
        {
        }

        public T Add(T entity)
        {
            return ImplementationSet.Add(entity);
        }

        public T Remove(T entity)
        {
            return ImplementationSet.Remove(entity);
        }

        public T Update<TEntity>(TEntity entity) where TEntity : T, IUpdateableEntity
        {
            // Loads the tracked row by Key and copies the incoming values onto it, so the next
            // SaveChanges writes them; the caller's object, not the tracked one, is returned.
            var instance = ImplementationSet.Find(entity.Key);
            Context.Entry(instance).CurrentValues.SetValues(entity);
            return entity;
        }
    }
}
