/*
 * Picks whether a discount is a percentage or a value. StringEnumConverter with camel-case text
 * writes it to JSON as "percentage" or "value" rather than as a number.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    [JsonConverter(typeof(StringEnumConverter), true)]
    public enum DiscountMode
    {
        Percentage,
        Value
    }
}
