/*
 * Records one event on a purchasing document by type, date and user. It has three free-text data
 * values and an optional detail reference number.
 */
using System;

namespace Braremex.Domain.Accounting
{
    public class PurchasingEvent
    {
        public string DocumentType { get; set; }
        public int DocumentNumber { get; set; }

        public int? DetailReferenceNumber { get; set; }
        public DateTime Date { get; set; }
        public string Type { get; set; }
        public string UserId { get; set; }
        public string Data1 { get; set; }
        public string Data2 { get; set; }
        public string Data3 { get; set; }
    }
}
