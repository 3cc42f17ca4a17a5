/*
 * Holds bank sheet lines and the analysis values attached to them. BankSheetDetail identifies a
 * line by bank account code, sheet number and line number, and carries its value, balance,
 * allocation and transaction type. BankSheetDetailAnalysisValue stores one value keyed by DetailId
 * and UserFieldId.
 */
using Braremex.Domain.Attributes;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace Braremex.Domain.Accounting
{
    public class BankSheetDetail
    {
        [FieldIndex(0)]
        public int Id { get; set; }

        [FieldIndex(1)]
        public string BankAccountCode { get; set; }

        [FieldIndex(2)]
        public int SheetNumber { get; set; }

        [FieldIndex(3)]
        public int LineNumber { get; set; }

        [FieldIndex(4)]
        public DateTime TransactionDate { get; set; }

        [FieldIndex(5)]
        public string Description { get; set; }

        [FieldIndex(6)]
        public decimal Value { get; set; }

        [FieldIndex(7)]
        public decimal Balance { get; set; }

        [FieldIndex(8)]
        public int Allocation { get; set; }

        [FieldIndex(9)]
        public string TransactionType { get; set; }

        [FieldIndex(10)]
        public DateTime HighDate { get; set; }

        /// <summary>
        /// This Comment has no FieldIndex tag and no CommentId beside it, unlike BankAccount,
        /// CoreAccount and Currency.
        /// </summary>
        public Comment Comment { get; set; }
    }

    public class BankSheetDetailAnalysisValue
    {
        [FieldIndex(0)]
        public int Id { get; set; }

        [FieldIndex(1)]
        public int DetailId { get; set; }

        [FieldIndex(2)]
        public int UserFieldId { get; set; }

        [FieldIndex(3)]
        public string Value { get; set; }

    }
}
