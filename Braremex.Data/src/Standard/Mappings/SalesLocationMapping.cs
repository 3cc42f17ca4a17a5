/*
 * Maps SalesLocation onto MS_LOCATION with the same column names that PurchasingLocationMapping
 * gives MP_LOCATION. The two mappings are independent, so renaming a column in one does not change
 * the other.
 */
using System.Data.Entity.ModelConfiguration;

using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
    public class SalesLocationMapping : EntityTypeConfiguration<SalesLocation>
    {
        public SalesLocationMapping()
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

            // Nothing is ignored here. Any public property of SalesLocation not listed above is
            // still mapped by convention to a column with its own name.
            ToTable("MS_LOCATION");
        }
    }
}
