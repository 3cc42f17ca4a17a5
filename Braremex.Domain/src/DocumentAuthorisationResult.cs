/*
 * Holds a document's authorisation outcome, with year, period, status, title and user, plus one
 * result per detail.
 */
using System.Collections.Generic;

namespace Braremex.Domain
{
    public class DocumentAuthorisationResult
    {
        /// <summary>
        /// Details starts as an empty list so callers can add to it without a null check. The
        /// setter can still replace it.
        /// </summary>
        public DocumentAuthorisationResult()
        {
            Details = new List<DetailAuthorisationResult>();
        }

        public int Id { get; set; }

        public string YearCode { get; set; }

        public string PeriodCode { get; set; }

        public string OrderProcessingStatus { get; set; }

        public string ProcessingStatusTitle { get; set; }

        public string AuthorisationUserId { get; set; }

        public List<DetailAuthorisationResult> Details { get; set; }
    }
}
