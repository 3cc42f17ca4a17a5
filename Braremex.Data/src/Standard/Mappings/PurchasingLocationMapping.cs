/*
 * Maps PurchaseLocation onto MP_LOCATION. The column list matches the one SalesLocationMapping
 * uses for MS_LOCATION, so purchase and sales locations share a column layout but are kept in
 * separate tables.
 */
using System.Data.Entity.ModelConfiguration;

using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
    public class PurchasingLocationMapping : EntityTypeConfiguration<PurchaseLocation>
    {
        public PurchasingLocationMapping()
        {
            HasKey(x => x.Id);

            Property(x => x.Code).HasColumnName("LOCATION");
            Property(x => x.Title).HasColumnName("TITLE");
            Property(x => x.Parent).HasColumnName("PARENT");
            Property(x => x.Name).HasColumnName("NAME");
            Property(x => x.Node).HasColumnName("NODE");
            Property(x => x.NominalCode).HasColumnName("NOMINAL");
            Property(x => x.AccountCode).HasColumnName("ACCOUNT");
            Property(x => x.DeliveryAddress).HasColumnName("DELIVERYADDRESS");
            Property(x => x.ContactName).HasColumnName("CONTACT");
            Property(x => x.DeliveryDetails).HasColumnName("DELIVERYDETAILS");
            Property(x => x.Route).HasColumnName("ROUTE");
            Property(x => x.CompanyCode).HasColumnName("COMPANYCODE");
            Property(x => x.TaxType).HasColumnName("TAXTYPE");
            Property(x => x.VatNominalId).HasColumnName("VAT_NOMINAL_ID");
            // LedgerCode is left out of the model, so it is never written to or read from
            // MP_LOCATION. The sales mapping has no such exclusion.
            Ignore(x => x.LedgerCode);

            ToTable("MP_LOCATION");
        }
    }
}
