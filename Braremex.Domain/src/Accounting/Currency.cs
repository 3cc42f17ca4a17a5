/*
 * Holds a currency's code, title, symbol and access level, with two short counts of decimal
 * places: one for display and one for rates. CommentId is kept out of JSON while the nested
 * Comment is serialized.
 */
using Braremex.Domain.Attributes;
using Newtonsoft.Json;

namespace Braremex.Domain.Accounting
{
    public class Currency
    {

        [FieldIndex(0)]
        public int Id { get; set; }

        [FieldIndex(1)]
        public string Code { get; set; }

        [FieldIndex(2)]
        public string Title { get; set; }

        [FieldIndex(3)]
        public int AccessLevel { get; set; }

        [FieldIndex(4)]
        public string Symbol { get; set; }

        [FieldIndex(5)]
        public short DisplayDecimals { get; set; }

        [FieldIndex(6)]
        public short RateDecimals { get; set; }

        [JsonIgnore]
        public int CommentId { get; set; }

        public Comment Comment { get; set; }
    }
}
