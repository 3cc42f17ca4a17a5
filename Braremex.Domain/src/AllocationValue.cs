/*
 * Holds a detail id with an amount and formats the pair as text.
 */
namespace Braremex.Domain
{
    public class AllocationValue
    {
        public int DetailId { get; set; }

        public decimal Value { get; set; }

        public override string ToString()
        {
            // Only a positive value is printed with the id, so 7 with 0 gives "7" and 7 with 3
            // gives "7=3".
            if (Value > decimal.Zero)
            {
                return string.Format("{0}={1}", DetailId, Value);
            }

            return DetailId.ToString();
        }
    }
}
