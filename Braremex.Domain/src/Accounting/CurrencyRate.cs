using System;
using Braremex.Domain.Attributes;

namespace Braremex.Domain.Accounting
{
    /// <summary>
    /// A rate between two currencies. DateRange is kept as text.
    /// Record mapped to numbered storage columns through FieldIndex; the rate applies from
    /// StartDate for CurrencyCode.
    /// </summary>
    public class CurrencyRate
    {
        public string FromCurrencyCode { get; set; }
        public string ToCurrencyCode { get; set; }
        public string DateRange { get; set; }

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
