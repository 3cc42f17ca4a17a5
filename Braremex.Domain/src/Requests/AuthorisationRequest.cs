/*
 * Carries one authorisation step for a document: forward and backward statuses, a reason, a
 * comment and workflow flags. The members marked JsonIgnore hold reference numbers, source ids,
 * events and status, which stay out of JSON.
 */
using Braremex.Domain.Accounting;
using Braremex.Domain.Headers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Braremex.Domain.Requests
{
    public class AuthorisationRequest
    {
        /// <summary>
        /// The three lists start empty so callers can add to them without null checks.
        /// </summary>
        public AuthorisationRequest()
        {
            ReferenceNumbers = new List<int>();
            SourceIds = new List<int>();
            Events = new List<PurchasingEvent>();
        }

        public int Id { get; set; }

        public bool WorkflowEnabled { get; set; }

        public bool MoveFromRegister { get; set; }

        public string OrderProcessingStatus { get; set; }

        public string BackwardsProcessingStatus { get; set; }

        public KeyListKeyHeader Reason { get; set; }

        public string Comment { get; set; }

        [JsonIgnore]
        public bool UpdateDocumentRequired { get; set; }

        [JsonIgnore]
        public List<int> ReferenceNumbers { get; set; }

        [JsonIgnore]
        public List<int> SourceIds { get; set; }

        [JsonIgnore]
        public List<PurchasingEvent> Events { get; set; }

        [JsonIgnore]
        public string Status { get; set; }

        /// <summary>
        /// Returns this instance so calls can be chained. Only the exact, case-sensitive
        /// "CANCELLED" also overwrites OrderProcessingStatus, so "cancelled" sets Status alone and
        /// leaves OrderProcessingStatus as it was.
        /// </summary>
        public AuthorisationRequest SetStatus(string status)
        {
            Status = status;
            if (Status == "CANCELLED")
            {
                OrderProcessingStatus = Status;
            }
            return this;
        }
    }
}
