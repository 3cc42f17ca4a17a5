/*
 * Maps StockType onto MP_STOCKTYPE for Entity Framework 6, covering codes, units, stock limits,
 * ordered and held quantities, costs and tax settings. The row is keyed by Id, while the stock
 * type code sits in a STOCKTYPE column, the same column name the stock item tables use as the
 * first part of their keys. Two properties are excluded from the model, so only their stored
 * counterparts reach the database.
 */
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
    public class StockTypeMapping : System.Data.Entity.ModelConfiguration.EntityTypeConfiguration<StockType>
    {
        public StockTypeMapping()
        {
            // Id has no column name set, so EF uses one named after the property. Code is not part
            // of the key, and nothing here makes it unique.
            base.HasKey((StockType x) => x.Id);
            base.Property((StockType e) => e.Code).HasColumnName("STOCKTYPE");
            base.Property((StockType e) => e.Title).HasColumnName("TITLE");
            // Parent, Name and Node are mapped as plain columns. No relationship to another
            // StockType is configured here.
            base.Property((StockType e) => e.Parent).HasColumnName("PARENT");
            base.Property((StockType e) => e.Name).HasColumnName("NAME");
            base.Property((StockType e) => e.Node).HasColumnName("NODE");
            base.Property((StockType e) => e.SecondaryCode).HasColumnName("SECONDCODE");
            base.Property((StockType e) => e.Description).HasColumnName("DESCRIPTION");
            base.Property((StockType e) => e.UnitOfMeasure).HasColumnName("UNIT");
            base.Property((StockType e) => e.UnitDecimalPlaces).HasColumnName("UNITDP");
            base.Property((StockType e) => e.MinimumStockQuantity).HasColumnName("MINSTOCK");
            base.Property((StockType e) => e.MaximumStockQuantity).HasColumnName("MAXSTOCK");
            base.Property((StockType e) => e.ReorderThreshold).HasColumnName("REORDER");
            base.Property((StockType e) => e.ShelfLife).HasColumnName("SHELFLIFE");
            base.Property((StockType e) => e.AlternativeStockCode).HasColumnName("ALTSTOCKCODE");
            base.Property((StockType e) => e.DiminishingMethod).HasColumnName("DIMINISHING");
            // The PRINTSTATUS column is read into PrintStatusBacking. PrintStatus itself is
            // ignored below, so EF never reads or writes a column for it.
            base.Property((StockType e) => e.PrintStatusBacking).HasColumnName("PRINTSTATUS");
            base.Property((StockType e) => e.MinimumOrderQuantity).HasColumnName("ORDERMIN");
            base.Property((StockType e) => e.CommentId).HasColumnName("COMMID");
            base.Property((StockType e) => e.PurchaseOrderedQuantity).HasColumnName("PORDEREDQTY");
            base.Property((StockType e) => e.SalesOrderedQuantity).HasColumnName("SORDEREDQTY");
            base.Property((StockType e) => e.InStockQuantity).HasColumnName("INSTOCKQTY");
            base.Property((StockType e) => e.StandardCostPrice1).HasColumnName("STDCOSTPRICE1");
            base.Property((StockType e) => e.StandardCostPrice2).HasColumnName("STDCOSTPRICE2");
            base.Property((StockType e) => e.VatCode).HasColumnName("VATCODE");
            base.Property((StockType e) => e.AllocatedQuantity).HasColumnName("ALLOCATEDQTY");
            base.Property((StockType e) => e.CostPrice).HasColumnName("COSTPRICE");
            base.Property((StockType e) => e.TaxType).HasColumnName("TAXTYPE");
            base.Property((StockType e) => e.UseDates).HasColumnName("USEDATES");
            base.Property((StockType e) => e.UseBatch).HasColumnName("USEBATCH");
            // EF tracks neither Comment nor PrintStatus, so only the mapped CommentId and
            // PrintStatusBacking values are loaded and saved.
            base.Ignore((StockType x) => x.Comment);
            base.Ignore((StockType x) => x.PrintStatus);
            base.ToTable("MP_STOCKTYPE");
        }
    }
}
