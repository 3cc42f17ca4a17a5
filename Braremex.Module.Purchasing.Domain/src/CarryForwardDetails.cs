/*
 * Groups header values, from the required date and reference through the delivery location and
 * three user fields to a comment, as one settable object. Every member is null until set.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using System;

    using Braremex.Domain.Accounting;

    public class CarryForwardDetails
    {
        public DateTime? RequiredDate { get; set; }

        public string Reference { get; set; }

        public SalesLocation DeliveryLocation { get; set; }

        public string UserField1 { get; set; }

        public string UserField2 { get; set; }

        public string UserField3 { get; set; }

        public Comment Comment { get; set; }
    }
}
