/*
 * Identifies a linked detail line by its id, document type, number and date, processing status,
 * user and reference number.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using System;

    public class LinkDetailLine
    {
        public int Id { get; set; }

        public DateTime? DocumentDate { get; set; }

        public string DocumentType { get; set; }

        public int DocumentNumber { get; set; }

        public string OrderProcessingStatus { get; set; }

        public string UserId { get; set; }

        public int ReferenceNumber { get; set; }
    }
}
