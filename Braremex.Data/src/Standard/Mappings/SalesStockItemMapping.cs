/*
 * Maps SalesStockItem onto the DS_STOCKITEM table for Entity Framework 6. It has the same key
 * shape as the purchase-side item mapping but its own columns, such as process time, net mass,
 * volume and commodity code.
 */
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
    public class SalesStockItemMapping : System.Data.Entity.ModelConfiguration.EntityTypeConfiguration<SalesStockItem>
    {
        public SalesStockItemMapping()
        {
            // Type and Code together identify a row, in that key order, so Find takes the type
            // first and the code second.
            base.HasKey((SalesStockItem x) => new
            {
                x.Type,
                x.Code
            });
            base.Property((SalesStockItem e) => e.Code).HasColumnName("STOCKITEM");
            base.Property((SalesStockItem e) => e.Type).HasColumnName("STOCKTYPE");
            base.Property((SalesStockItem e) => e.Title).HasColumnName("TITLE");
            base.Property((SalesStockItem e) => e.ProcessTime).HasColumnName("PROCESSTIME");
            base.Property((SalesStockItem e) => e.ProductReference).HasColumnName("PRODUCTREF");
            base.Property((SalesStockItem e) => e.UnitOfMeasure).HasColumnName("UNIT");
            base.Property((SalesStockItem e) => e.UnitDecimalPlaces).HasColumnName("UNITDP");
            base.Property((SalesStockItem e) => e.Quantity).HasColumnName("QUANTITY");
            base.Property((SalesStockItem e) => e.Price).HasColumnName("PRICE");
            base.Property((SalesStockItem e) => e.NetMass).HasColumnName("NETMASS");
            base.Property((SalesStockItem e) => e.Volume).HasColumnName("VOLUME");
            base.Property((SalesStockItem e) => e.CommodityCode).HasColumnName("COMMCODE");
            base.Property((SalesStockItem e) => e.SupplyUnits).HasColumnName("SUPPUNITS");
            base.Property((SalesStockItem e) => e.CommentId).HasColumnName("COMMID");
            base.Property((SalesStockItem e) => e.TaxType).HasColumnName("TAXTYPE");
            // Comment stays out of the model. The stored value is CommentId in COMMID, so EF never
            // fills Comment when loading an item.
            base.Ignore((SalesStockItem x) => x.Comment);
            // The table name is fixed here rather than derived from the class name by EF's naming
            // convention.
            base.ToTable("DS_STOCKITEM");
        }
    }
}
