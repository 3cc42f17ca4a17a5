using System.Data.Entity.ModelConfiguration;

namespace Braremex.Data.Common
{
    /// <summary>
    /// Marker for an entity mapped in the system database; the generic arguments carry the entity
    /// type and its entity configuration.
    /// </summary>
    public interface IMelretixSystemDataMapping
    {
    }

    public interface IMelretixSystemDataMapping<TEntity, TEntityConfiguration> : IMelretixSystemDataMapping
        where TEntity : class
        where TEntityConfiguration : EntityTypeConfiguration<TEntity>
    {
    }
}
