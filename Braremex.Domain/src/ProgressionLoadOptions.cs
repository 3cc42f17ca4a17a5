/*
 * Extends list loading options with a document type, a search term, a stock item and stock type,
 * and flags for progression and stock filtering.
 */
namespace Braremex.Domain
{
    public class ProgressionLoadOptions : LoadOptions
    {
        public string DocumentType { get; set; }

        public string SearchTerm { get; set; }

        public string StockItem { get; set; }

        public string StockType { get; set; }

        public bool WithProgression { get; set; }

        public bool FilterByStock { get; set; }
    }
}
