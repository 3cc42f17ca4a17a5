using System.Data.Entity.ModelConfiguration;
using Braremex.Data.Common;

namespace Braremex.Data.Standard
{
  /// <summary>
  /// Maps a generic type to a database set. This version does not
  /// apply or use any Entity Configuration, and should be used only
  /// for testing or reading simple structures.
  /// </summary>
  /// <typeparam name="T">The type to map a database set for.</typeparam>
  public class StandardDataMapping<T> : IStandardDataMapping<T> where T : class
  {
  }

  /// <summary>
  /// Maps a generic type to a database set, with a predefined data 
  /// configuration specified using entity framework. Use this version
  /// for database and entity mappings that are more complicated or need customisations.
  /// </summary>
  /// <typeparam name="T">The type to map a database set for.</typeparam>
  /// <typeparam name="TEntityConfiguration">An entity framework entity configuration.</typeparam>
  public class StandardDataMapping<T, TEntityConfiguration> : IStandardDataMapping<T, TEntityConfiguration>
    where T : class
    where TEntityConfiguration : EntityTypeConfiguration<T>
  {
  }
}
