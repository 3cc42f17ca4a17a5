using System;
using Braremex.Domain.Attributes;

namespace Braremex.Domain.Accounting
{
    /// <summary>
    /// Record mapped to numbered storage columns through FieldIndex; the rate applies from
    /// StartDate for CurrencyCode.
    /// </summary>
    public class CurrencyRate
    {
        [FieldIndex(0)]
        public int Id { get; set; }

        [FieldIndex(1)]
        public string CurrencyCode { get; set; }

        [FieldIndex(2)]
        public DateTime StartDate { get; set; }
        
        [FieldIndex(3)]
        public decimal Rate { get; set; }
        
        [FieldIndex(4)]
        public short RateDecimals { get; set; }
    }
}
