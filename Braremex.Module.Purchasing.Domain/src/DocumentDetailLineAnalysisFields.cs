/*
 * Groups the analysis fields of one detail line under that line's id.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using System.Collections.Generic;

    public class DocumentDetailLineAnalysisFields
    {
        public List<DetailLineAnalysisField> DetailLineAnalysisFields { get; set; }

        public int DetailLineId { get; set; }
    }
}
