/*
 * Holds a purchase location's code, account, contact, delivery, nominal and tax details under
 * FieldIndex positions 0 to 13, plus untagged company and ledger codes and an unmapped supplier
 * flag.
 */
using Braremex.Domain.Attributes;
using System.ComponentModel.DataAnnotations.Schema;

namespace Braremex.Domain.Accounting
{
    public class PurchaseLocation
    {
        [FieldIndex(0)]
        public int Id { get; set; }
        
        [FieldIndex(1)]
        public string Code { get; set; }
        
        [FieldIndex(2)]
        public string AccountCode { get; set; }
          
        [FieldIndex(3)]
        public string ContactName { get; set; }

        [FieldIndex(4)]
        public string DeliveryAddress { get; set; }

        [FieldIndex(5)]
        public string DeliveryDetails { get; set; }

        [FieldIndex(6)]
        public string Name { get; set; }

        [FieldIndex(7)]
        public  string Node { get; set; }

        [FieldIndex(8)]
        public  string NominalCode { get; set; }

        [FieldIndex(9)]
        public  string Parent { get; set; }

        [FieldIndex(10)]
        public  string Route { get; set; }

        [FieldIndex(11)]
        public  string TaxType { get; set; }

        [FieldIndex(12)]
        public  string Title { get; set; }

        /// <summary>
        /// A null VatNominalId leaves the location with no VAT nominal.
        /// </summary>
        [FieldIndex(13)]
        public  int? VatNominalId { get; set; }

        /// <summary>
        /// CompanyCode and LedgerCode carry no FieldIndex tag, unlike the properties above.
        /// </summary>
        public string CompanyCode { get; set; }
        
        public string LedgerCode { get; set; }

        /// <summary>
        /// NotMapped keeps this flag out of Entity Framework's database mapping, so its value is
        /// not stored with the row.
        /// </summary>
        [NotMapped]
        public bool ExternalSupplier { get; set; }
    }
}
