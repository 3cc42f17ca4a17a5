/*
 * Maps the InterimDocumentDetail entity onto the D_INTERIMDET table for Entity Framework by giving
 * each listed property its column name. The configuration only takes effect once it is added to a
 * model builder's configurations.
 */
using System.Data.Entity.ModelConfiguration;

using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
    public class InterimDocumentDetailMapping : EntityTypeConfiguration<InterimDocumentDetail>
    {
        public InterimDocumentDetailMapping()
        {
            // Id is given no column name, so by convention it maps to a column named Id. Every
            // other listed property is renamed to an upper-case column.
            HasKey(x => x.Id);
            Property(e => e.DocumentId).HasColumnName("DOC_ID");
            Property(e => e.DetailDate).HasColumnName("DETAILDATE");
            Property(e => e.AccountId).HasColumnName("ACCOUNT_ID");
            Property(e => e.Information1).HasColumnName("INFO1");
            Property(e => e.Information2).HasColumnName("INFO2");
            Property(e => e.Information3).HasColumnName("INFO3");
            Property(e => e.Quantity).HasColumnName("QUANTITY");
            Property(e => e.ItemValue).HasColumnName("ITEMVALUE");
            Property(e => e.VatRate).HasColumnName("VATRATE");
            Property(e => e.LineType).HasColumnName("LINETYPE");
            Property(e => e.CommentId).HasColumnName("COMMID");
            Property(e => e.Information4).HasColumnName("INFO4");
            Property(e => e.NominalId).HasColumnName("NOMINAL_ID");
            Property(e => e.TaxType).HasColumnName("TAXTYPE");
            // Comment is excluded from the model, so Entity Framework never loads or saves it.
            // Only CommentId is stored, in COMMID.
            Ignore(x => x.Comment);

            ToTable("D_INTERIMDET");
        }
    }
}
