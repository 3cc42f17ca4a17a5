/*
 * Pairs a key value with its description, as plain data with no attributes.
 */
namespace Braremex.Domain.Accounting {
    public class AnalysisKey {
        public string Value { get; set; }
        public string Description { get; set; }
    }
}
