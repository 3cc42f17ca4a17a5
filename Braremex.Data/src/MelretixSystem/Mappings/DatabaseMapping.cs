/*
 * Configures Entity Framework to map Database entities onto table M_DATABASE, with Id as key and
 * each other mapped property required.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain;


namespace Braremex.Data.MelretixSystem.Mappings
{
    public class DatabaseMapping : EntityTypeConfiguration<Database>
    {
        public DatabaseMapping()
        {
            // Id has no HasColumnName, so EF uses its default column name for it.
            HasKey(e => e.Id);
            Property(e => e.Name).IsRequired().HasColumnName("NAME");
            Property(e => e.Version).IsRequired().HasColumnName("VERSION");
            Property(e => e.Title).IsRequired().HasColumnName("TITLE");
            Property(e => e.IsDisabled).IsRequired().HasColumnName("DISABLED");
            Property(e => e.IsEventEngineEnabled).IsRequired().HasColumnName("EVENTENGINE");
            ToTable("M_DATABASE");
        }
    }
}
