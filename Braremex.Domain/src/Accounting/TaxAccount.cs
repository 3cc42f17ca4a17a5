/*
 * Carries an account's tax start and end dates, status and automatic setting at FieldIndex 36 to
 * 39, keyed by LedgerCode and Code, which have no index.
 */
using System;
using Braremex.Domain.Attributes;

namespace Braremex.Domain.Accounting
{
	public class TaxAccount
	{
		public string LedgerCode { get; set; }

		public string Code { get; set; }
        
		[FieldIndex(36)]
		public DateTime TaxStartDate { get; set; }

		[FieldIndex(37)]
		public DateTime TaxEndDate { get; set; }

		[FieldIndex(38)]
		public string TaxStatus { get; set; }

		[FieldIndex(39)]
		public string TaxAutomatic { get; set; }
	}
}
