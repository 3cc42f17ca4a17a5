/*
 * A marker type with no members: its two type arguments carry the entity and its EF configuration,
 * which the mapping collection reads back by reflection.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Data.Common;


namespace Braremex.Data.MelretixSystem
{
    public class MelretixSystemDataMapping<TEntity, TEntityConfiguration> : IMelretixSystemDataMapping<TEntity, TEntityConfiguration>
        where TEntity : class
        where TEntityConfiguration : EntityTypeConfiguration<TEntity>
    { }
}
