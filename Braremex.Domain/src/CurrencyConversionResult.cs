/*
 * Holds a converted value alongside an error amount.
 */
namespace Braremex.Domain
{
    public class CurrencyConversionResult
    {
        public decimal Value { get; set; }

        public decimal ErrorAmount { get; set; }
    }
}
