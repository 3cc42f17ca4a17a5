/*
 * Holds one user field value for a purchasing detail line, keyed by DetailId and UserFieldId.
 */
using Braremex.Domain.Attributes;
using Newtonsoft.Json;

namespace Braremex.Domain.Accounting
{
    public class PurchasingDetailAnalysisValue
    {
        /// <summary>
        /// A null Id leaves the value without an identifier.
        /// </summary>
        [FieldIndex(0)]
        public int? Id { get; set; }

        [FieldIndex(1)]
        public int DetailId { get; set; }

        [FieldIndex(2)]
        public int UserFieldId { get; set; }

        /// <summary>
        /// UserfieldTitle is the only property here without a FieldIndex tag.
        /// </summary>
        public string UserfieldTitle { get; set; }

        [FieldIndex(3)]
        public string Value { get; set; }
    }
}
