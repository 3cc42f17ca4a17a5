/*
 * Tells Entity Framework how to read and write Session rows, requiring every mapped column but
 * one, so EF validation rejects a session that leaves any of them null.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain;


namespace Braremex.Data.MelretixSystem.Mappings
{
    /// <summary>
    /// Sessions in MELRETIX_SESSIONS, keyed by Token.
    /// </summary>
    public class SessionMapping : EntityTypeConfiguration<Session>
    {
        public SessionMapping()
        {
            HasKey(e => e.Token);
            Property(e => e.Created).IsRequired().HasColumnName("Created");
            Property(e => e.Expires).IsRequired().HasColumnName("Expires");
            Property(e => e.Server).IsRequired().HasColumnName("Server");
            Property(e => e.UserId).IsRequired().HasColumnName("UserID");
            Property(e => e.UserTitle).IsRequired().HasColumnName("UserTitle");
            // The Database property is stored in DatabaseName, not in a column named Database.
            Property(e => e.Database).IsRequired().HasColumnName("DatabaseName");
            Property(e => e.CompanyCode).IsRequired().HasColumnName("CompanyCode");
            Property(e => e.IpAddress).IsRequired().HasColumnName("IPAddress");
            // LocationCode has no IsRequired, so unlike the other columns it may be saved as null.
            Property(e => e.LocationCode).HasColumnName("LocationCode");

            ToTable("MELRETIX_SESSIONS");
        }
    }
}
