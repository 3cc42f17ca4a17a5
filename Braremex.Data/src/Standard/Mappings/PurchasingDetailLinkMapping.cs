/*
 * Maps PurchasingDetailLink to DP_DETAILREF, recording an optional linked quantity between a
 * source and a target reference number.
 */
using Braremex.Domain.Accounting;
using System.Data.Entity.ModelConfiguration;

namespace Braremex.Data.Standard.Mappings
{
    public class PurchasingDetailLinkMapping : EntityTypeConfiguration<PurchasingDetailLink>
    {
        public PurchasingDetailLinkMapping()
        {
            // Keying on the source and target pair allows only one link, with one quantity,
            // between any two references in that direction.
            this.HasKey(e => new { e.SourceReferenceNumber, e.TargetReferenceNumber });
            this.Property(e => e.SourceReferenceNumber).IsRequired().HasColumnName("REFNOFROM");
            this.Property(e => e.TargetReferenceNumber).IsRequired().HasColumnName("REFNOTO");
            this.Property(e => e.Quantity).HasColumnName("LINKQTY");

            this.ToTable("DP_DETAILREF");
        }
    }
}
