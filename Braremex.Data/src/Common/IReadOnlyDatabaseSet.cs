using System.Linq;

namespace Braremex.Data.Common
{
    /// <summary>
    /// Query-only view of one entity set; usable directly as a LINQ source.
    /// </summary>
    public interface IReadOnlyDatabaseSet<T> : IQueryable<T> where T : class
    {
        IQueryable<T> AsQueryable();

        IQueryable<T> AsNoTracking();
    }
}
