/*
 * Describes a delivery location for a sales account: its code, contact, delivery address and
 * details, name, node and parent strings, nominal code, route, tax type and title. FieldIndex
 * values run from 0 to 13 without gaps; CompanyCode has none.
 */
namespace Braremex.Domain.Accounting
{
    public class SalesLocation
    {
        [Attributes.FieldIndex(0)]
        public int Id { get; set; }
        [Attributes.FieldIndex(1)]
        public string Code { get; set; }
        [Attributes.FieldIndex(2)]
        public string AccountCode { get; set; }
        [Attributes.FieldIndex(3)]
        public string ContactName { get; set; }
        [Attributes.FieldIndex(4)]
        public string DeliveryAddress { get; set; }
        [Attributes.FieldIndex(5)]
        public string DeliveryDetails { get; set; }
        [Attributes.FieldIndex(6)]
        public string Name { get; set; }
        [Attributes.FieldIndex(7)]
        public string Node { get; set; }
        [Attributes.FieldIndex(8)]
        public string NominalCode { get; set; }
        [Attributes.FieldIndex(9)]
        public string Parent { get; set; }
        [Attributes.FieldIndex(10)]
        public string Route { get; set; }
        [Attributes.FieldIndex(11)]
        public string TaxType { get; set; }
        [Attributes.FieldIndex(12)]
        public string Title { get; set; }
        /// <summary>
        /// A nullable id, so a location may have no VAT nominal, while NominalCode above refers to
        /// a nominal by code rather than by id.
        /// </summary>
        [Attributes.FieldIndex(13)]
        public int? VatNominalId { get; set; }
        public string CompanyCode { get; set; }
    }
}
