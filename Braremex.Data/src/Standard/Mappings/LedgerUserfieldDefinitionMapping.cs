/*
 * Maps LedgerUserfieldDefinition onto M_LEDGERUSERFIELDS, keyed by the pair of ledger and user
 * field ids.
 */
using System.Data.Entity.ModelConfiguration;

using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
    public class LedgerUserfieldDefinitionMapping : EntityTypeConfiguration<LedgerUserfieldDefinition>
    {
        public LedgerUserfieldDefinitionMapping()
        {
            // The key is composite, so each LedgerId and UserFieldId pair can occur only once. The
            // context treats two entities with the same pair as the same row.
            HasKey(x => new { x.LedgerId, x.UserFieldId });

            Property(x => x.LedgerId).HasColumnName("LEDGER_ID");
            Property(x => x.UserFieldId).HasColumnName("USERFIELD_ID");
            Property(x => x.Position).HasColumnName("USERFIELD_POSITION");
            Property(x => x.IsMandatory).HasColumnName("MANDATORY");

            ToTable("M_LEDGERUSERFIELDS");
        }
    }
}
