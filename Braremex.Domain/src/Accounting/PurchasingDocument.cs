/*
 * Represents a purchasing document header together with its detail lines. It holds the number,
 * type, supplier account, dates, period and year, nominal, status, amounts, user fields,
 * authorisation and a linked comment. FieldIndex values run from 0 to 30 with gaps at 3, 17, 18,
 * 27 and 28. AccountTitle, NominalTitle, SourcingCost, CompanyCode, AttachmentCount, Total and
 * DetailLines have no index. The constructor starts DetailLines as an empty list, so lines can be
 * added straight away.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Braremex.Domain.Accounting
{
    public class PurchasingDocument
    {
        public PurchasingDocument()
        {
            // Without this, DetailLines would be null on a new document; the public setter can
            // still replace it or set it to null.
            DetailLines = new List<PurchasingDetailLine>();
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
        /// <summary>
        /// Declared third but indexed 14; the attribute value, not the declaration order, is what
        /// FieldIndex carries.
        /// </summary>
        [Attributes.FieldIndex(14)]
        public string AccountCode { get; set; }
        public string AccountTitle { get; set; }
        [Attributes.FieldIndex(4)]
        public decimal? Amount { get; set; }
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
        public string NominalTitle { get; set; }
        [Attributes.FieldIndex(11)]
        public string OrderProcessingStatus { get; set; }
        [Attributes.FieldIndex(12)]
        public DateTime? RequiredDate { get; set; }
        [Attributes.FieldIndex(13)]
        public int UpdateCount { get; set; }
        [Attributes.FieldIndex(15)]
        public string Address { get; set; }
        [Attributes.FieldIndex(16)]
        public string ContactCode { get; set; }
        [Attributes.FieldIndex(19)]
        public string LocationCode { get; set; }
        [Attributes.FieldIndex(20)]
        public string Person { get; set; }
        [Attributes.FieldIndex(21)]
        public decimal? SettlementAmount { get; set; }
        [Attributes.FieldIndex(22)]
        public string SourceReference { get; set; }
        public decimal? SourcingCost { get; set; }
        [Attributes.FieldIndex(23)]
        public string UserId { get; set; }
        [Attributes.FieldIndex(24)]
        public string UserField1 { get; set; }
        [Attributes.FieldIndex(25)]
        public string UserField2 { get; set; }
        [Attributes.FieldIndex(26)]
        public string UserField3 { get; set; }
        [JsonIgnore]
        public int CommentId { get; set; }
        public Comment Comment { get; set; }
        [Attributes.FieldIndex(29)]
        public string AuthorisationUserId { get; set; }
        [Attributes.FieldIndex(30)]
        public string AuthorisationStatus { get; set; }
        public string CompanyCode { get; set; }
        public int AttachmentCount { get; set; }
        /// <summary>
        /// A plain decimal with no FieldIndex; nothing in this class computes it from DetailLines
        /// or Amount.
        /// </summary>
        public decimal Total { get; set; }
        public List<PurchasingDetailLine> DetailLines { get; set; }
    }
}
