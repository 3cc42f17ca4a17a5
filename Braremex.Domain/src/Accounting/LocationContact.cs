/*
 * Holds one contact recorded against a location: the location and contact codes, plus department,
 * office, forenames, surname, salutation, and telephone, fax and email details, all as plain
 * strings. Each property has a FieldIndex from 0 to 9 in declaration order, with no gaps.
 */
using Newtonsoft.Json;

namespace Braremex.Domain.Accounting
{
    public class LocationContact
    {
        [Attributes.FieldIndex(0)]
        public string LocationCode { get; set; }
        [Attributes.FieldIndex(1)]
        public string ContactCode { get; set; }
        [Attributes.FieldIndex(2)]
        public string Department { get; set; }
        [Attributes.FieldIndex(3)]
        public string EmailAddress { get; set; }
        [Attributes.FieldIndex(4)]
        public string FaxNumber { get; set; }
        [Attributes.FieldIndex(5)]
        public string Forenames { get; set; }
        [Attributes.FieldIndex(6)]
        public string Office { get; set; }
        [Attributes.FieldIndex(7)]
        public string Salutation { get; set; }
        [Attributes.FieldIndex(8)]
        public string Surname { get; set; }
        [Attributes.FieldIndex(9)]
        public string TelephoneNumber { get; set; }
    }
}
