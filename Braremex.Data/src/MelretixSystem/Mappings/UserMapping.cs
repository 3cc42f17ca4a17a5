/*
 * Configures Entity Framework to map User entities onto table M_USER, keyed by Id, with most
 * columns required.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain;


namespace Braremex.Data.MelretixSystem.Mappings
{
    public class UserMapping : EntityTypeConfiguration<User>
    {
        public UserMapping()
        {
            HasKey(e => e.Id);
            // Username, not Id, is stored in the USERID column; Id remains the key.
            Property(x => x.Username).IsRequired().HasColumnName("USERID");
            Property(e => e.Title).IsRequired().HasColumnName("TITLE");
            Property(x => x.UsergroupId).IsRequired().HasColumnName("GROUP_ID");
            Property(e => e.IsActive).IsRequired().HasColumnName("ACTIVE");
            Property(e => e.WindowsAuthenticated).IsRequired().HasColumnName("WINAUTH");
            // EmailAddress is the only property here not marked required, so it may be null.
            Property(e => e.EmailAddress).HasColumnName("EMAILADDR");
            ToTable("M_USER");
        }
    }
}
