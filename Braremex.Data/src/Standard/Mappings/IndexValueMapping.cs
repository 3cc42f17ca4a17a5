/*
 * Maps IndexValue onto D_KEYVALUES. Each row ties a required value in KEYVALUE to the index code
 * in KEYNAME, with an optional title.
 */
using Braremex.Domain.Accounting;
using System.Data.Entity.ModelConfiguration;

namespace Braremex.Data.Standard.Mappings
{
    public class IndexValueMapping : EntityTypeConfiguration<IndexValue>
    {
        public IndexValueMapping()
        {
            HasKey(x => x.Id);

            Property(e => e.IndexCode).IsRequired().HasColumnName("KEYNAME");
            Property(e => e.Value).IsRequired().HasColumnName("KEYVALUE");
            Property(e => e.Title).HasColumnName("TITLE");

            ToTable("D_KEYVALUES");
        }
    }
}
