/*
 * Describes a schedule that repeats a source document as a target document. It holds start and end
 * dates, an interval and its type, a number of occurrences, a period type and the initial status
 * for each target. FieldIndex values run from 0 to 12 without gaps. UseLastDayOfMonth is stored as
 * a "Y"/"N" string that holds the index and is hidden from JSON, behind a bool wrapper.
 */
using Newtonsoft.Json;
using System;

namespace Braremex.Domain.Accounting
{
    public class RecurringDocument
    {
        [Attributes.FieldIndex(0)]
        public string Name { get; set; }
        [Attributes.FieldIndex(1)]
        public int SourceDocumentNumber { get; set; }
        [Attributes.FieldIndex(2)]
        public DateTime EndDate { get; set; }
        [Attributes.FieldIndex(3)]
        public int Interval { get; set; }
        [Attributes.FieldIndex(4)]
        public string IntervalType { get; set; }
        [Attributes.FieldIndex(5)]
        [JsonIgnore]
        public string UseLastDayOfMonthBacking { get; private set; } = "N";
        public bool UseLastDayOfMonth
        {
            get
            {
                // Only an exact, case-sensitive "Y" reads as true; the default "N" and any other
                // text read as false.
                return UseLastDayOfMonthBacking == "Y";
            }

            set
            {
                UseLastDayOfMonthBacking = value ? "Y" : "N";
            }
        }
        [Attributes.FieldIndex(6)]
        public int NumberOfOccurrences { get; set; }
        [Attributes.FieldIndex(7)]
        public int PeriodType { get; set; }
        [Attributes.FieldIndex(8)]
        public string SourceDocumentType { get; set; }
        [Attributes.FieldIndex(9)]
        public DateTime StartDate { get; set; }
        [Attributes.FieldIndex(10)]
        public string TargetDocumentInitialStatus { get; set; }
        [Attributes.FieldIndex(11)]
        public string TargetDocumentType { get; set; }
        [Attributes.FieldIndex(12)]
        public string Title { get; set; }
    }
}
