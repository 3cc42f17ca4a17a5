/*
 * Defines one accounting period within a year, by year code and period code, with a title, a
 * mnemonic and an access level. PeriodEnd is nullable, so a period may have no end date set.
 */
using System;

namespace Braremex.Domain.Accounting
{
    public class Period
    {
        [Attributes.FieldIndex(0)]
        public int Id { get; set; }
        [Attributes.FieldIndex(1)]
        public string YearCode { get; set; }
        [Attributes.FieldIndex(2)]
        public string Code { get; set; }
        [Attributes.FieldIndex(3)]
        public string Title { get; set; }
        [Attributes.FieldIndex(4)]
        public DateTime? PeriodEnd { get; set; }
        [Attributes.FieldIndex(5)]
        public int AccessLevel { get; set; }
        [Attributes.FieldIndex(6)]
        public string Mnemonic { get; set; }
        public string CompanyCode { get; set; }
    }
}
