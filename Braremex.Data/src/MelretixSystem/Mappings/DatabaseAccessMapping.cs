/*
 * Configures Entity Framework to map DatabaseAccess entities onto table M_DATABASEACCESS, with Id
 * as the key and every other property required and stored under its own upper-case column name.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain;


namespace Braremex.Data.MelretixSystem.Mappings
{
    public class DatabaseAccessMapping : EntityTypeConfiguration<DatabaseAccess>
    {
        public DatabaseAccessMapping()
        {
            HasKey(e => e.Id);
            Property(e => e.DatabaseId).IsRequired().HasColumnName("DATABASE_ID");
            // UsergroupId is stored in GROUP_ID, not in a column named after the property.
            Property(e => e.UsergroupId).IsRequired().HasColumnName("GROUP_ID");
            Property(e => e.Application).IsRequired().HasColumnName("APPLICATION");
            Property(e => e.AccessLevel).IsRequired().HasColumnName("ACCESS_LEVEL");
            Property(e => e.AllowedAccess).IsRequired().HasColumnName("ALLOWED_ACCESS");
            ToTable("M_DATABASEACCESS");
        }
    }
}
