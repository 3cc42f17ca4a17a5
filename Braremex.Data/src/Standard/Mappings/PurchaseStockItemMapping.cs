/*
 * Maps the PurchaseStockItem entity onto the DP_STOCKITEM table for Entity Framework 6, pairing
 * each mapped property with a column name and setting a composite key. The constructor only
 * records settings. EF applies them when this configuration is added to a model builder, so
 * nothing here runs against the database.
 */
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
    public class PurchaseStockItemMapping : System.Data.Entity.ModelConfiguration.EntityTypeConfiguration<PurchaseStockItem>
    {
        public PurchaseStockItemMapping()
        {
            // The key is the pair of Type and Code, so the table holds one row per stock type and
            // item code. The order in the anonymous type is the order EF expects key values in, as
            // in Find(type, code).
            base.HasKey((PurchaseStockItem x) => new
            {
                x.Type,
                x.Code
            });
            base.Property((PurchaseStockItem e) => e.Code).HasColumnName("STOCKITEM");
            base.Property((PurchaseStockItem e) => e.Type).HasColumnName("STOCKTYPE");
            base.Property((PurchaseStockItem e) => e.LedgerCode).HasColumnName("LEDGER");
            base.Property((PurchaseStockItem e) => e.AccountCode).HasColumnName("ACCOUNT");
            base.Property((PurchaseStockItem e) => e.Title).HasColumnName("TITLE");
            base.Property((PurchaseStockItem e) => e.ProductReference).HasColumnName("PRODUCTREF");
            base.Property((PurchaseStockItem e) => e.UnitOfMeasure).HasColumnName("UNIT");
            base.Property((PurchaseStockItem e) => e.MinimumOrderQuantity).HasColumnName("ORDERMIN");
            base.Property((PurchaseStockItem e) => e.EconomicalOrderQuantity).HasColumnName("ORDERECO");
            base.Property((PurchaseStockItem e) => e.Price).HasColumnName("PRICE");
            base.Property((PurchaseStockItem e) => e.LeadTime).HasColumnName("LEADTIME");
            base.Property((PurchaseStockItem e) => e.Notes).HasColumnName("NOTES");
            base.Property((PurchaseStockItem e) => e.ProductTitle).HasColumnName("PRODUCTTITLE");
            base.Property((PurchaseStockItem e) => e.ItemsPerBatch).HasColumnName("ITEMSPERBATCH");
            base.Property((PurchaseStockItem e) => e.Quantity).HasColumnName("QUANTITY");
            base.Property((PurchaseStockItem e) => e.UnitDecimalPlaces).HasColumnName("UNITDP");
            base.Property((PurchaseStockItem e) => e.CommentId).HasColumnName("COMMID");
            base.Property((PurchaseStockItem e) => e.PreferredSupplier).HasColumnName("PREFSUPPLIER");
            base.Property((PurchaseStockItem e) => e.TaxType).HasColumnName("TAXTYPE");
            // Comment is excluded from the model, so EF neither looks for a column nor infers a
            // relationship for it. Only CommentId is stored, in COMMID.
            base.Ignore((PurchaseStockItem x) => x.Comment);
            base.ToTable("DP_STOCKITEM");
        }
    }
}
