using System;
using System.Collections.Generic;
using Braremex.Domain.Attributes;
using Newtonsoft.Json;

namespace Braremex.Domain.Accounting
{
    /// <summary>
    /// One posted accounting line; the FieldIndex numbers skip gaps, so column positions must stay
    /// as they are.
    /// </summary>
    public class AccountingDetailLine
    {
        /// <summary>
        /// Starts with an empty analysis list so callers can add values without a null check.
        /// </summary>
        public AccountingDetailLine()
        {
            this.DetailAnalysisFields = new List<AccountingDetailAnalysisValue>();
        }

        /// <summary>
        /// Gets or sets the account detail identifier.
        /// </summary>
        /// <value>
        /// The account detail identifier.
        /// </value>
        [FieldIndex(0)]
        public int? Id { get; set; }

        /// <summary>
        /// Gets or sets the document identifier.
        /// </summary>
        /// <value>
        /// The detail document identifier.
        /// </value>
        [FieldIndex(1)]
        public int DocumentId { get; set; }

        /// <summary>
        /// Gets or sets the detail document type.
        /// </summary>
        /// <value>
        /// The document type.
        /// </value>
        [FieldIndex(2)]
        public string DocumentType { get; set; }

        /// <summary>
        /// Gets or sets the document number.
        /// </summary>
        /// <value>
        /// The document number.
        /// </value>
        [FieldIndex(3)]
        public int DocumentNumber { get; set; }

        /// <summary>
        /// Has no FieldIndex, so it is never read from or written to a storage column.
        /// </summary>
        public DateTime DocumentDate { get; set; }

        /// <summary>
        /// Gets or sets the detail reference number.
        /// </summary>
        /// <value>
        /// The detail reference number.
        /// </value>
        [FieldIndex(4)]
        public int ReferenceNumber { get; set; }

        /// <summary>
        /// Gets or sets the detail nominal code.
        /// </summary>
        /// <value>
        /// The nominal code.
        /// </value>
        [FieldIndex(5)]
        public string NominalCode { get; set; }

        /// <summary>
        /// Gets or sets the ledger code.
        /// </summary>
        /// <value>
        /// The ledger code.
        /// </value>
        [FieldIndex(6)]
        public string LedgerCode { get; set; }

        /// <summary>
        /// Gets or sets the account code.
        /// </summary>
        /// <value>
        /// The account code.
        /// </value>
        [FieldIndex(7)]
        public string AccountCode { get; set; }

        /// <summary>
        /// Gets or sets the detail description.
        /// </summary>
        /// <value>
        /// The detail description.
        /// </value>
        [FieldIndex(9)]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the detail due date.
        /// </summary>
        /// <value>
        /// The detail due date.
        /// </value>
        [FieldIndex(10)]
        public DateTime? DueDate { get; set; }

        /// <summary>
        /// Gets or sets the detail status.
        /// </summary>
        /// <value>
        /// The detail status.
        /// </value>
        [FieldIndex(14)]

        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the detail tax code.
        /// </summary>
        /// <value>
        /// The tax code.
        /// </value>
        [FieldIndex(17)]
        public string TaxCode { get; set; }

        /// <summary>
        /// Gets or sets the value in account currency.
        /// </summary>
        /// <value>
        /// The value in account currency.
        /// </value>
        [FieldIndex(21)]
        public decimal ValueInAccountCurrency { get; set; }

        /// <summary>
        /// Gets or sets the value in document currency.
        /// </summary>
        /// <value>
        /// The value in document currency.
        /// </value>
        [FieldIndex(22)]
        public decimal ValueInDocumentCurrency { get; set; }

        /// <summary>
        /// Gets or sets the value in home currency.
        /// </summary>
        /// <value>
        /// The value in home currency.
        /// </value>
        [FieldIndex(23)]
        public decimal ValueInHomeCurrency { get; set; }

        /// <summary>
        /// Gets or sets the value in nominal currency.
        /// </summary>
        /// <value>
        /// The value in nominal currency.
        /// </value>
        [FieldIndex(24)]
        public decimal ValueInNominalCurrency { get; set; }

        /// <summary>
        /// Gets or sets the detail user value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [FieldIndex(25)]
        public decimal UserValue { get; set; }

        /// <summary>
        /// Gets or sets the allocation number.
        /// </summary>
        /// <value>
        /// The allocation number.
        /// </value>
        [FieldIndex(29)]
        public int AllocationNumber { get; set; }

        /// <summary>
        /// Gets or sets detail discount.
        /// </summary>
        /// <value>
        /// The detail discount.
        /// </value>
        [FieldIndex(31)]
        public decimal? Discount { get; set; }

        /// <summary>
        /// Gets or sets the detail high date.
        /// </summary>
        /// <value>
        /// The detail high date.
        /// </value>
        [FieldIndex(33)]
        public DateTime? HighDate { get; set; }

        /// <summary>
        /// Gets or sets the detail high period.
        /// </summary>
        /// <value>
        /// The detail high period.
        /// </value>
        [FieldIndex(34)]
        public string HighPeriod { get; set; }

        /// <summary>
        /// Gets or sets the detail high year.
        /// </summary>
        /// <value>
        /// The detail high year.
        /// </value>
        [FieldIndex(35)]
        public string HighYear { get; set; }

        /// <summary>
        /// Gets or sets the detail input date.
        /// </summary>
        /// <value>
        /// The detail input date.
        /// </value>
        [FieldIndex(36)]
        public DateTime InputDate { get; set; }

        /// <summary>
        /// Gets or sets the detail input time.
        /// </summary>
        /// <value>
        /// The detail input time.
        /// </value>
        [FieldIndex(37)]
        public DateTime InputTime { get; set; }

        /// <summary>
        /// Gets or sets the detail payment delay list.
        /// </summary>
        /// <value>
        /// The detail payment delay list.
        /// </value>
        [FieldIndex(38)]
        public string PayList { get; set; }

        /// <summary>
        /// Gets or sets the detail first user field.
        /// </summary>
        /// <value>
        /// The detail first user field.
        /// </value>
        [FieldIndex(40)]
        public string UserField1 { get; set; }

        /// <summary>
        /// Gets or sets the detail second user field.
        /// </summary>
        /// <value>
        /// The detail second user field.
        /// </value>
        [FieldIndex(41)]
        public string UserField2 { get; set; }

        /// <summary>
        /// Gets or sets the detail third user field.
        /// </summary>
        /// <value>
        /// The detail third user field.
        /// </value>
        [FieldIndex(42)]
        public string UserField3 { get; set; }

        /// <summary>
        /// Gets or sets the cross account code.
        /// </summary>
        /// <value>
        /// The cross account code.
        /// </value>
        [FieldIndex(46)]
        public string CrossAccountCode { get; set; }

        /// <summary>
        /// Gets or sets the detail cross ledger code.
        /// </summary>
        /// <value>
        /// The detail cross ledger code.
        /// </value>
        [FieldIndex(47)]
        public string CrossLedgerCode { get; set; }

        /// <summary>
        /// Gets or sets the authorisation user id.
        /// </summary>
        /// <value>
        /// The authorisation user id.
        /// </value>
        [FieldIndex(48)]
        public string AuthorisationUserId { get; set; }

        /// <summary>
        /// Gets or sets the detail comment identifier.
        /// </summary>
        /// <value>
        /// The detail comment identifier.
        /// </value>
        [JsonIgnore]
        public int CommentId { get; set; }

        /// <summary>
        /// Gets or sets the details comment.
        /// </summary>
        /// <value>
        /// The detail comment.
        /// </value>
        public Comment Comment { get; set; }

        /// <summary>
        /// Gets or sets the detail transaction type.
        /// </summary>
        /// <value>
        /// The detail transaction type.
        /// </value>
        [FieldIndex(51)]
        public byte TransactionType { get; set; }

        /// <summary>
        /// Gets or sets the detail year code.
        /// </summary>
        /// <value>
        /// The detail year code.
        /// </value>
        [FieldIndex(52)]
        public string YearCode { get; set; }

        /// <summary>
        /// Gets or sets the detail period code.
        /// </summary>
        /// <value>
        /// The detail period code.
        /// </value>
        [FieldIndex(53)]
        public string PeriodCode { get; set; }

        /// <summary>
        /// Has no FieldIndex, so it lives only on the object.
        /// </summary>
        public string CompanyCode { get; set; }

        /// <summary>
        /// Has no FieldIndex, so it is held outside the line's own columns; starts empty, never
        /// null, unless it is set to null.
        /// </summary>
        public List<AccountingDetailAnalysisValue> DetailAnalysisFields { get; set; }
    }
}
