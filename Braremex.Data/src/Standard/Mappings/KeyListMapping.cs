/*
 * Maps KeyList onto M_KEYLIST, using its Code, held in the KEYLIST column, as the primary key
 * instead of a separate Id.
 */
using Braremex.Domain.Accounting;
using System.Data.Entity.ModelConfiguration;

namespace Braremex.Data.Standard.Mappings
{
    public class KeyListMapping : EntityTypeConfiguration<KeyList>
    {
        public KeyListMapping()
        {
            HasKey(x => x.Code);

            Property(x => x.Code).HasColumnName("KEYLIST");
            Property(x => x.Title).HasColumnName("TITLE");
            Property(x => x.IsHierarchical).HasColumnName("HIERARCHICAL");

            ToTable("M_KEYLIST");
        }
    }
}
