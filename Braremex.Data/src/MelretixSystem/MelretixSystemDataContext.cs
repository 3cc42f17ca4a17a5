/*
 * Provides the Entity Framework context for the system database, exposing read-only sets for
 * access rules, databases, settings, users and tasks. The model is not fixed in code:
 * OnModelCreating asks the injected mapping collection for configuration types and creates each
 * one. Any mapping must therefore be in the collection before EF first builds the model for this
 * context type, and EF caches that model afterwards.
 */
using System;
using System.Data.Entity;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Task = Braremex.Domain.Accounting.Task;
using Database = Braremex.Domain.Database;
using System.Diagnostics;


namespace Braremex.Data.MelretixSystem
{
    public class MelretixSystemDataContext : DataContextBase, IMelretixSystemDataContext
    {
        private readonly IMelretixSystemDataMappingCollection _dataMappingCollection;

        public MelretixSystemDataContext(string connectionString, IMelretixSystemDataMappingCollection dataMappingCollection)
            : base(connectionString)
        {
            _dataMappingCollection = dataMappingCollection ?? throw new ArgumentNullException(nameof(dataMappingCollection));

            if (Debugger.IsAttached)
            {
                // Database here is the context's own Database property, not the Database entity
                // alias, which is why the static SetInitializer call below is fully qualified.
                Database.Log = Console.Write;
            }

            // A null initializer stops EF from creating, checking or migrating the schema on first
            // use.
            System.Data.Entity.Database.SetInitializer<MelretixSystemDataContext>(null);
        }

        protected override Log Log => Log.CreateFor<MelretixSystemDataContext>();

        /// <summary>
        /// Each read of these properties builds a new ReadOnlyDatabaseSet over this context rather
        /// than returning a cached one.
        /// </summary>
        public IReadOnlyDatabaseSet<DatabaseAccess> DatabaseAccessRules => new ReadOnlyDatabaseSet<DatabaseAccess>(this);
        public IReadOnlyDatabaseSet<Database> Databases => new ReadOnlyDatabaseSet<Database>(this);
        public IReadOnlyDatabaseSet<SystemSetting> SystemSettings => new ReadOnlyDatabaseSet<SystemSetting>(this);
        public IReadOnlyDatabaseSet<User> Users => new ReadOnlyDatabaseSet<User>(this);

        public IReadOnlyDatabaseSet<Task> Tasks => new ReadOnlyDatabaseSet<Task>(this);

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            var entityConfigurationTypes = _dataMappingCollection.GetEntityConfigurationsTypes();
            foreach (var configurationType in entityConfigurationTypes)
            {
                // Each configuration type needs a public parameterless constructor; dynamic
                // dispatch picks the generic Configurations.Add overload at run time, which a call
                // on a plain object could not.
                dynamic configurationInstance = Activator.CreateInstance(configurationType);
                modelBuilder.Configurations.Add(configurationInstance);
            }
        }
    }
}
