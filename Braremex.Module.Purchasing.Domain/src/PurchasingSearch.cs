/*
 * Describes purchasing search criteria: input and document date ranges, sort order, type and
 * status filters, a document number range, supplier, location and creator.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using System;
    using System.Collections.Generic;

    using Braremex.Domain.Accounting;
    using Braremex.Domain.Common;

    public class DateSearch
    {
        /// <summary>
        /// Both ends are nullable, so a range may give one end, both ends or neither.
        /// </summary>
        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }
    }

    public class PurchasingOrderBy
    {
        public string Title { get; set; }

        public string Value { get; set; }

        public bool IsDescending { get; set; }

        public bool HideOnAccountingMode { get; set; }
    }

    public class PurchasingSearch
    {
        public DateSearch InputDate { get; set; }

        public DateSearch DocumentDate { get; set; }

        /// <summary>
        /// A list, so several sort keys can be given, each with its own direction.
        /// </summary>
        public List<PurchasingOrderBy> OrderBy { get; set; }

        public string SelectedType { get; set; }

        public string Status { get; set; }

        public string DocumentStatus { get; set; }

        public int? DocumentNumberFrom { get; set; }

        public int? DocumentNumberTo { get; set; }

        public PurchaseLocation Supplier { get; set; }

        public SalesLocation Location { get; set; }

        public IHeader Creator { get; set; }
    }
}
