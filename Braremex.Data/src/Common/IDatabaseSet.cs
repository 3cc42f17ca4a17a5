namespace Braremex.Data.Common
{
    /// <summary>
    /// Entity set that also takes changes; they are written when the context saves.
    /// </summary>
    public interface IDatabaseSet<T> : IReadOnlyDatabaseSet<T> where T : class
    {
        T Add(T entity);

        T Remove(T entity);
    }
}
