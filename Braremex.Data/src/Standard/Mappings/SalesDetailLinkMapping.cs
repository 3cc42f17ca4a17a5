/*
 * Maps SalesDetailLink onto DS_DETAILREF, where each row links a source reference number to a
 * target one with a linked quantity.
 */
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
    public class SalesDetailLinkMapping : System.Data.Entity.ModelConfiguration.EntityTypeConfiguration<SalesDetailLink>
    {
        public SalesDetailLinkMapping()
        {
            // Keying on the pair allows one row per source and target combination, so a second
            // link between the same two references is a key conflict.
            base.HasKey((SalesDetailLink e) => new
            {
                e.SourceReferenceNumber,
                e.TargetReferenceNumber
            });
            base.Property((SalesDetailLink e) => e.SourceReferenceNumber).IsRequired().HasColumnName("REFNOFROM");
            base.Property((SalesDetailLink e) => e.TargetReferenceNumber).IsRequired().HasColumnName("REFNOTO");
            base.Property((SalesDetailLink e) => e.Quantity).HasColumnName("LINKQTY");
            base.ToTable("DS_DETAILREF");
        }
    }
}
