/*
 * Records a nominal split for a stock type and item: the nominal by code, id and database id, the
 * ledger and account, a rate and an update counter. FieldIndex values run from 0 to 10 without
 * gaps; CompanyCode and ItemType have none.
 */
namespace Braremex.Domain.Accounting
{
    public class StockNominalSplit
    {
        [Attributes.FieldIndex(0)]
        public int Id { get; set; }
        [Attributes.FieldIndex(1)]
        public string StockTypeCode { get; set; }
        [Attributes.FieldIndex(2)]
        public string StockItemCode { get; set; }
        [Attributes.FieldIndex(3)]
        public string NominalCode { get; set; }
        [Attributes.FieldIndex(4)]
        public int NominalId { get; set; }
        [Attributes.FieldIndex(5)]
        public int NominalDatabaseId { get; set; }
        [Attributes.FieldIndex(6)]
        public string LedgerCode { get; set; }
        [Attributes.FieldIndex(7)]
        public string AccountCode { get; set; }
        [Attributes.FieldIndex(8)]
        public int AccountId { get; set; }
        /// <summary>
        /// A decimal with no range check in this class.
        /// </summary>
        [Attributes.FieldIndex(9)]
        public decimal Rate { get; set; }
        [Attributes.FieldIndex(10)]
        public int UpdateCount { get; set; }
        public string CompanyCode { get; set; }
        public string ItemType { get; set; }
    }
}
