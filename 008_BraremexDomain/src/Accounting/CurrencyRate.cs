namespace Braremex.Domain.Accounting
{
    /// <summary>
    /// A rate between two currencies. DateRange is kept as text.
    /// </summary>
    public class CurrencyRate
    {
        public string FromCurrencyCode { get; set; }
        public string ToCurrencyCode { get; set; }
        public string DateRange { get; set; }
        public decimal Rate { get; set; }
    }
}
