/*
 * Extends a purchasing detail line with outstanding and total progression amounts, a diminishing
 * method and a reference.
 */
namespace Braremex.Domain.Accounting {
    public class ProgressionDetail : PurchasingDetailLine {
        public decimal OutstandingProgression { get; set; }
        public decimal OutstandingAmount { get; set; }
        public decimal TotalProgression { get; set; }
        public string DiminishingMethod { get; set; }
        public string Reference { get; set; }
    }
}
