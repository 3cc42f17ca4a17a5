/*
 * Records which entity types the data layer maps and binds IDatabaseSet<T> to DatabaseSet<T> in
 * the dependency resolver for each one. Later it reports the entity configuration types that
 * StandardDataContext instantiates when building its model. Add must run before that report, since
 * GetEntityConfigurationsTypes sets a flag after which Add throws.
 */
namespace Braremex.Data.Standard
{
  using System;
  using System.Collections.Generic;
  using Common;
  using Domain;
  using MELRETIX.DependencyResolver.Interfaces;

  public class StandardDataMappingCollection : List<IStandardDataMapping>, IStandardDataMappingCollection
  {
    private readonly IDependencyResolver _dependencyResolver;
    private readonly Braremex.Common.Log _log = Braremex.Common.Log.CreateFor<StandardDataMappingCollection>();

    private bool _entityConfigurationTypesLoaded;

    public StandardDataMappingCollection(IDependencyResolver dependencyResolver)
    {
      _dependencyResolver = dependencyResolver ?? throw new ArgumentNullException("dependencyResolver");
    }

    /// <summary>
    /// This hides List.Add, so registrations made through a List&lt;IStandardDataMapping&gt;
    /// reference skip the binding and the lock check.
    /// </summary>
    public void Add(IStandardDataMapping dataMapping)
    {
      if(dataMapping == null) throw new ArgumentNullException("dataMapping");

      if(_entityConfigurationTypesLoaded)
      {
        throw new Exception("A data mapping cannot be added once the entity configuration types have been loaded.");
      }

      // For StandardDataMapping<Commitment, CommitmentMapping> this yields [Commitment,
      // CommitmentMapping], and the first argument is taken as the entity type.
      var types = dataMapping.GetType().GenericTypeArguments;      
      if(types == null || types.Length == 0) throw new Exception("The data mapping provided does not contain any generic type arguments.");
      var entityType = types[0];

      var databaseSetType = typeof(IDatabaseSet<>);
      var databaseSetInterfaceType = databaseSetType.MakeGenericType(new[] { entityType });

      var databaseSetImplType = typeof(DatabaseSet<>);
      var databaseSetImplementationType = databaseSetImplType.MakeGenericType(new[] { entityType });

      _dependencyResolver.Bind(databaseSetInterfaceType, databaseSetImplementationType, Array.Empty<IConstructorArgument>());

      _log.Debug("Data mapping added for '" + entityType.Name + "'.");

      // The mapping is stored only after Bind returns, so a failing Bind leaves the list
      // unchanged.
      base.Add(dataMapping);
    }

    public List<Type> GetEntityConfigurationsTypes()
    {
      var entityConfigurationTypes = new List<Type>();

      foreach(var dataMapping in this)
      {
        var types = dataMapping.GetType().GenericTypeArguments;
        // Mappings with one generic argument only get the resolver binding from Add and contribute
        // nothing here.
        if(types.Length == 2)
        {
          entityConfigurationTypes.Add(types[1]);
        }
      }

      // The flag is set even when no configuration types were found, so Add is locked either way.
      _entityConfigurationTypesLoaded = true;

      return entityConfigurationTypes;
    }
  }
}
