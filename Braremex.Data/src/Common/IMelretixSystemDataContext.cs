/*
 * Declares query-only access to five system tables; unlike the company context it has no editable
 * set and no SaveChanges.
 */
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Task = Braremex.Domain.Accounting.Task;
using Database = Braremex.Domain.Database;

namespace Braremex.Data.Common
{
    /// <summary>
    /// Read-only sets over the system database tables.
    /// </summary>
    public interface IMelretixSystemDataContext : System.IDisposable
    {
        IReadOnlyDatabaseSet<DatabaseAccess> DatabaseAccessRules { get; }
        IReadOnlyDatabaseSet<Database> Databases { get; }
        IReadOnlyDatabaseSet<SystemSetting> SystemSettings { get; }
        IReadOnlyDatabaseSet<User> Users { get; }
        /// <summary>
        /// Task is the accounting domain type through the alias above, not the threading one.
        /// </summary>
        IReadOnlyDatabaseSet<Task> Tasks { get; }
    }
}
