/*
 * Maps FrameworkEvent to PSO_EVENTS, where each column name matches its property name except for
 * the data column.
 */
using Braremex.Domain;
using System.Data.Entity.ModelConfiguration;

namespace Braremex.Data.Standard.Mappings
{
    public class FrameworkEventMapping : EntityTypeConfiguration<FrameworkEvent>
    {
        public FrameworkEventMapping()
        {
            this.HasKey(x => x.Id);
            this.Property(e => e.Date).IsRequired().HasColumnName("Date");
            this.Property(e => e.ModuleName).IsRequired().HasColumnName("ModuleName");
            this.Property(e => e.UserId).IsRequired().HasColumnName("UserId");
            this.Property(e => e.Category).IsRequired().HasColumnName("Category");
            this.Property(e => e.SubCategory).HasColumnName("SubCategory");
            this.Property(e => e.ParentId).HasColumnName("ParentId");
            this.Property(e => e.ParentKey).HasColumnName("ParentKey");
            // DataString is saved under the column name Data, while the Data property is excluded
            // below, so only the string form reaches the database.
            this.Property(e => e.DataString).IsRequired().HasColumnName("Data");
            this.Ignore(e => e.Data);
            this.ToTable("PSO_EVENTS");
        }
    }
}
