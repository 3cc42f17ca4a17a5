/*
 * Maps PurchasingEvent records to the MP_DOCEVENT table, naming each column and marking which
 * values must be present.
 */
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
    public class PurchasingEventMapping : System.Data.Entity.ModelConfiguration.EntityTypeConfiguration<PurchasingEvent>
    {
        public PurchasingEventMapping()
        {
            // Six properties form the key, so two events clash only if document type, number,
            // reference, date, user and event type all match. The listed order sets EF's key
            // order.
            base.HasKey((PurchasingEvent e) => new
            {
                e.DocumentType,
                e.DocumentNumber,
                e.DetailReferenceNumber,
                e.Date,
                e.UserId,
                e.Type
            });
            base.Property((PurchasingEvent e) => e.DocumentType).HasColumnName("DOCTYPE").IsRequired();
            base.Property((PurchasingEvent e) => e.DocumentNumber).HasColumnName("DOCNUM").IsRequired();
            // REFNO is not marked required, but as a key part EF still treats it as non-nullable.
            base.Property((PurchasingEvent e) => e.DetailReferenceNumber).HasColumnName("REFNO");
            base.Property((PurchasingEvent e) => e.Date).HasColumnName("EVENTDATE").IsRequired();
            base.Property((PurchasingEvent e) => e.Type).HasColumnName("EVENT").IsRequired();
            base.Property((PurchasingEvent e) => e.UserId).HasColumnName("USERID").IsRequired();
            // The three data columns are optional and get no setting beyond their names.
            base.Property((PurchasingEvent e) => e.Data1).HasColumnName("DATA1");
            base.Property((PurchasingEvent e) => e.Data2).HasColumnName("DATA2");
            base.Property((PurchasingEvent e) => e.Data3).HasColumnName("DATA3");
            base.ToTable("MP_DOCEVENT");
        }
    }
}
