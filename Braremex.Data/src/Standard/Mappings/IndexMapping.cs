/*
 * Maps the Index entity onto M_KEYS. Its three flags are stored through Backing properties, and
 * the matching plain properties are ignored, so each flag lives in one column only.
 */
using Braremex.Domain.Accounting;
using System.Data.Entity.ModelConfiguration;

namespace Braremex.Data.Standard.Mappings
{
    public class IndexMapping : EntityTypeConfiguration<Index>
    {
        public IndexMapping()
        {
            HasKey(x => x.Id);

            // The index code sits in KEYNAME, the same column name IndexValueMapping uses for
            // IndexValue.IndexCode in D_KEYVALUES.
            Property(e => e.Code).IsRequired().HasColumnName("KEYNAME");
            Property(e => e.Title).IsRequired().HasColumnName("TITLE");
            Property(e => e.IndexType).IsRequired().HasColumnName("KEYLEDGER");
            // LedgerCode and KeyField are the only columns here not marked required.
            Property(e => e.LedgerCode).HasColumnName("LEDGER");
            Property(e => e.KeyField).HasColumnName("KEYFIELD");
            Property(e => e.IsCompulsoryBacking).IsRequired().HasColumnName("KEYSTATE");
            Property(e => e.IsMultipleEntryBacking).IsRequired().HasColumnName("KEYENTRIES");
            Property(e => e.IsClosedSetBacking).IsRequired().HasColumnName("KEYVALUE");

            Ignore(x => x.IsClosedSet);
            Ignore(x => x.IsCompulsory);
            Ignore(x => x.IsMultipleEntry);

            ToTable("M_KEYS");
        }
    }
}
