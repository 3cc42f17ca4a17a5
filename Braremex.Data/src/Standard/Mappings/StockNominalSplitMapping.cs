/*
 * Maps StockNominalSplit rows to DD_STOCKNOMSPLIT, which pairs a stock type and item with a
 * nominal code, an optional ledger and account, a rate and a company code.
 */
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
    public class StockNominalSplitMapping : System.Data.Entity.ModelConfiguration.EntityTypeConfiguration<StockNominalSplit>
    {
        public StockNominalSplitMapping()
        {
            // Unlike the stock item mappings, the key is a single Id with no column name set, so
            // EF maps it to a column named after the property.
            base.HasKey((StockNominalSplit x) => x.Id);
            // IsRequired makes these columns non-nullable. EF validation rejects a null in any of
            // them on save where the property type can hold null. LEDGER, ACCOUNT, RATE and the
            // two id columns carry no such rule.
            base.Property((StockNominalSplit e) => e.UpdateCount).IsRequired().HasColumnName("UPCOUNT");
            base.Property((StockNominalSplit e) => e.StockTypeCode).IsRequired().HasColumnName("STOCKTYPE");
            base.Property((StockNominalSplit e) => e.StockItemCode).IsRequired().HasColumnName("STOCKITEM");
            base.Property((StockNominalSplit e) => e.ItemType).IsRequired().HasColumnName("ITEMTYPE");
            base.Property((StockNominalSplit e) => e.LedgerCode).HasColumnName("LEDGER");
            base.Property((StockNominalSplit e) => e.NominalCode).IsRequired().HasColumnName("NOMINAL");
            base.Property((StockNominalSplit e) => e.AccountCode).HasColumnName("ACCOUNT");
            base.Property((StockNominalSplit e) => e.Rate).HasColumnName("RATE");
            base.Property((StockNominalSplit e) => e.CompanyCode).IsRequired().HasColumnName("COMPANYCODE");
            base.Property((StockNominalSplit e) => e.NominalId).HasColumnName("NOMINAL_ID");
            base.Property((StockNominalSplit e) => e.AccountId).HasColumnName("ACCOUNT_ID");
            base.Property((StockNominalSplit e) => e.NominalDatabaseId).IsRequired().HasColumnName("NOMINAL_DB_ID");
            base.ToTable("DD_STOCKNOMSPLIT");
        }
    }
}
