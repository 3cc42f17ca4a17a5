using System.Data.Entity.ModelConfiguration;

namespace Braremex.Data.Common
{
    /// <summary>
    /// Marker for an entity mapped in the company database; the generic arguments carry the entity
    /// type and, where given, its entity configuration.
    /// </summary>
    public interface IStandardDataMapping
    {
    }

    public interface IStandardDataMapping<T> : IStandardDataMapping where T : class
    {
    }

    public interface IStandardDataMapping<T, TEntityConfiguration> : IStandardDataMapping
        where T : class
        where TEntityConfiguration : EntityTypeConfiguration<T>
    {
    }
}
