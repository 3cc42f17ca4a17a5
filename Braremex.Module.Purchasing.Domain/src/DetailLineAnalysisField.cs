/*
 * Describes one analysis user field on a detail line: its id, title, data type, whether it is
 * required, a filter and a value.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using Braremex.Domain.Common;

    public class DetailLineAnalysisField
    {
        public int UserfieldId { get; set; }

        public string UserfieldTitle { get; set; }

        public UserfieldTypes DataType { get; set; }

        public bool Required { get; set; }

        public string Filter { get; set; }

        /// <summary>
        /// Typed as object, so this class does not tie the value's runtime type to DataType.
        /// </summary>
        public object Value { get; set; }
    }
}
