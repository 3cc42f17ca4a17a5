/*
 * Collects mapping registrations and, for each one added, binds IDatabaseSet<T> to DatabaseSet<T>
 * in the dependency resolver for its entity type. The data context later calls
 * GetEntityConfigurationsTypes to pull configuration types from the registrations' generic
 * arguments. That call closes the collection, and any later Add throws.
 */
using System;
using System.Collections.Generic;
using Braremex.Common;
using Braremex.Data.Common;
using MELRETIX.DependencyResolver.Interfaces;


namespace Braremex.Data.MelretixSystem
{
    public class MelretixSystemDataMappingCollection : List<IMelretixSystemDataMapping>, IMelretixSystemDataMappingCollection
    {
        private readonly Log _log = Log.CreateFor<MelretixSystemDataMappingCollection>();

        private readonly IDependencyResolver _dependencyResolver;

        private bool _entityConfigurationTypesLoaded;


        public MelretixSystemDataMappingCollection(IDependencyResolver dependencyResolver)
        {
            _dependencyResolver = dependencyResolver ?? throw new ArgumentNullException(nameof(dependencyResolver));
        }

        /// <summary>
        /// Add hides List.Add with new, so these checks run only when called through this class
        /// type; a call through a List reference or AddRange skips them.
        /// </summary>
        public new void Add(IMelretixSystemDataMapping dataMapping)
        {
            if (dataMapping == null)
            {
                throw new ArgumentNullException(nameof(dataMapping));
            }

            if (_entityConfigurationTypesLoaded)
            {
                throw new Exception("A data mapping cannot be added once the entity configuration types have been loaded.");
            }

            // GenericTypeArguments is empty for a non-generic type, so a mapping class that is not
            // itself a closed generic is rejected here.
            var dataMappingGenericTypeArguments = dataMapping.GetType().GenericTypeArguments;

            if (dataMappingGenericTypeArguments == null || dataMappingGenericTypeArguments.Length == 0)
            {
                throw new Exception("The data mapping provided does not contain any generic type arguments.");
            }

            // The first generic argument is taken as the entity type, as in
            // MelretixSystemDataMapping<TEntity, TEntityConfiguration>.
            var entityTypeFromDataMapping = dataMappingGenericTypeArguments[0];
            // For example, a MelretixSystemDataMapping<User, UserMapping> yields User, so
            // IDatabaseSet<User> is bound to DatabaseSet<User> with no constructor arguments.
            var iDatabaseSetEntityType = typeof(IDatabaseSet<>).MakeGenericType(entityTypeFromDataMapping);
            var databaseSetEntityType = typeof(DatabaseSet<>).MakeGenericType(entityTypeFromDataMapping);

            _dependencyResolver.Bind(iDatabaseSetEntityType, databaseSetEntityType, Array.Empty<IConstructorArgument>());

            _log.Debug($"Data mapping added for '{entityTypeFromDataMapping.Name}'.");
            base.Add(dataMapping);
        }

        public List<Type> GetEntityConfigurationsTypes()
        {
            var entityConfigurationTypes = new List<Type>();

            foreach (IMelretixSystemDataMapping item in this)
            {
                Type[] genericArguments = item.GetType().GenericTypeArguments;
                // Mappings with other than two type arguments are skipped silently; the second
                // argument is taken as the configuration type.
                if (genericArguments.Length == 2)
                {
                    entityConfigurationTypes.Add(genericArguments[1]);
                }
            }

            // The flag is set even when the list is empty, and after that Add throws.
            _entityConfigurationTypesLoaded = true;
            return entityConfigurationTypes;
        }
    }
}
