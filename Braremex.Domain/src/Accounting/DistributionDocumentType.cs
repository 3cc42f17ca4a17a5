/*
 * Implements IDocumentType for distribution documents. It holds a code, a title, a document count
 * and three user field slots, each pairing a map number with a name.
 */
using Braremex.Domain.Attributes;
using Braremex.Domain.Common;
using Newtonsoft.Json;

namespace Braremex.Domain.Accounting
{
    public class DistributionDocumentType : IDocumentType
    {
        [FieldIndex(0)]
        public string Code { get; set; }

        [FieldIndex(5)]
        public int DocumentCount { get; set; }

        [FieldIndex(12)]
        public string Title { get; set; }

        /// <summary>
        /// The maps take FieldIndex 17 to 19 and the names take 20 to 22, so slot n uses 16+n and
        /// 19+n. For example, slot 2 has its map at 18 and its name at 21.
        /// </summary>
        [FieldIndex(17)]
        public int UserFieldMap1 { get; set; }

        [FieldIndex(18)]
        public int UserFieldMap2 { get; set; }

        [FieldIndex(19)]
        public int UserFieldMap3 { get; set; }

        [FieldIndex(20)]
        public string UserFieldName1 { get; set; }

        [FieldIndex(21)]
        public string UserFieldName2 { get; set; }

        [FieldIndex(22)]
        public string UserFieldName3 { get; set; }

        [JsonIgnore]
        public int CommentId { get; set; }

        public Comment Comment { get; set; }

    }
}
