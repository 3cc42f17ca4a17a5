/*
 * Represents a sales document header together with its detail lines. It holds the number, type,
 * customer account, dates, period and year, nominal, status, currency, location, settlement
 * amount, user fields, notes, authorisation and a linked comment. FieldIndex values run from 0 to
 * 30 with gaps at 4, 14, 15, 18 and 27; DeliveryCost, CompanyCode and DetailLines have no index.
 * The constructor starts DetailLines empty, so lines can be added at once.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Braremex.Domain.Accounting
{
    public class SalesDocument
    {
        public SalesDocument()
        {
            // A new document gets an empty, non-null list; the public setter can still replace it.
            DetailLines = new List<SalesDetailLine>();
        }

        [Attributes.FieldIndex(0)]
        public int Id { get; set; }
        /// <summary>
        /// Nullable, so null can stand for a document with no number.
        /// </summary>
        [Attributes.FieldIndex(1)]
        public int? Number { get; set; }
        [Attributes.FieldIndex(2)]
        public string Type { get; set; }
        [Attributes.FieldIndex(3)]
        public string AccountCode { get; set; }
        [Attributes.FieldIndex(5)]
        public DateTime DocumentDate { get; set; }
        [Attributes.FieldIndex(6)]
        public string PeriodCode { get; set; }
        [Attributes.FieldIndex(7)]
        public string YearCode { get; set; }
        [Attributes.FieldIndex(8)]
        public DateTime InputDate { get; set; }
        [Attributes.FieldIndex(9)]
        public DateTime InputTime { get; set; }
        [Attributes.FieldIndex(10)]
        public string NominalCode { get; set; }
        [Attributes.FieldIndex(11)]
        public string OrderProcessingStatus { get; set; }
        [Attributes.FieldIndex(12)]
        public DateTime? RequiredDate { get; set; }
        [Attributes.FieldIndex(13)]
        public int UpdateCount { get; set; }
        [Attributes.FieldIndex(16)]
        public string ContactCode { get; set; }
        [Attributes.FieldIndex(17)]
        public string Currency { get; set; }
        [Attributes.FieldIndex(19)]
        public string LocationCode { get; set; }
        [Attributes.FieldIndex(20)]
        public string Person { get; set; }
        [Attributes.FieldIndex(21)]
        public decimal? SettlementAmount { get; set; }
        [Attributes.FieldIndex(22)]
        public string SourceReference { get; set; }
        /// <summary>
        /// DeliveryCost is nullable and has no FieldIndex, unlike SettlementAmount above.
        /// </summary>
        public decimal? DeliveryCost { get; set; }
        [Attributes.FieldIndex(23)]
        public string UserId { get; set; }
        [Attributes.FieldIndex(24)]
        public string UserField1 { get; set; }
        [Attributes.FieldIndex(25)]
        public string UserField2 { get; set; }
        [Attributes.FieldIndex(26)]
        public string UserField3 { get; set; }
        /// <summary>
        /// Non-nullable and hidden from JSON, so with no comment it stays 0 and JSON carries the
        /// Comment object instead.
        /// </summary>
        [JsonIgnore]
        public int CommentId { get; set; }
        public Comment Comment { get; set; }
        [Attributes.FieldIndex(28)]
        public string Notes { get; set; }
        [Attributes.FieldIndex(29)]
        public string AuthorisationUserId { get; set; }
        [Attributes.FieldIndex(30)]
        public string AuthorisationStatus { get; set; }
        public string CompanyCode { get; set; }
        public List<SalesDetailLine> DetailLines { get; set; }
    }
}
