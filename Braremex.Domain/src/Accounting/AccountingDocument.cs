/*
 * Holds an accounting document header together with its lines in DetailLines. The constructor sets
 * DetailLines to an empty list, so lines can be added at once. The FieldIndex numbers skip 3 to 4,
 * 10 to 16, 18 to 22 and 27 to 28, so each index is an explicit position and not the declaration
 * order.
 */
using Braremex.Domain.Attributes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Braremex.Domain.Accounting
{

    public class AccountingDocument
    {
        public AccountingDocument()
        {
            DetailLines = new List<AccountingDetailLine>();
        }

        [FieldIndex(0)]
        public int Id { get; set; }

        [FieldIndex(1)]
        public int? Number { get; set; }

        [FieldIndex(2)]
        public string Type { get; set; }

        [FieldIndex(5)]
        public DateTime DocumentDate { get; set; }

        [FieldIndex(6)]
        public string PeriodCode { get; set; }

        [FieldIndex(7)]
        public string YearCode { get; set; }

        [FieldIndex(8)]
        public DateTime InputDate { get; set; }

        [FieldIndex(9)]
        public DateTime InputTime { get; set; }

        [FieldIndex(17)]
        public string Currency { get; set; }

        [FieldIndex(23)]
        public string UserId { get; set; }

        [FieldIndex(24)]
        public string UserField1 { get; set; }

        [FieldIndex(25)]
        public string UserField2 { get; set; }

        [FieldIndex(26)]
        public string UserField3 { get; set; }

        /// <summary>
        /// CommentId is kept out of JSON while Comment is serialized. JSON therefore carries the
        /// comment's own Id and Text, not a separate key.
        /// </summary>
        [JsonIgnore]
        public int CommentId { get; set; }

        public Comment Comment { get; set; }

        [FieldIndex(29)]
        public string AuthorisationUserId { get; set; }

        [FieldIndex(30)]
        public string AuthorisationStatus { get; set; }

        /// <summary>
        /// PreviousDate and PreviousTime are nullable, unlike DocumentDate and InputDate, so a
        /// document can have no previous date or time.
        /// </summary>
        [FieldIndex(31)]
        public DateTime? PreviousDate { get; set; }

        [FieldIndex(32)]
        public DateTime? PreviousTime { get; set; }

        /// <summary>
        /// CompanyCode, AttachmentCount and DetailLines have no FieldIndex tag.
        /// </summary>
        public string CompanyCode { get; set; }

        public int AttachmentCount { get; set; }

        public List<AccountingDetailLine> DetailLines { get; set; }

    }



}
