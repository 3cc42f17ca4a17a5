/*
 * Carries a subcontractor account's certificate, public liability, employers' liability and
 * retention details, each tied to a FieldIndex from 50 to 71. The account is identified by
 * LedgerCode and Code, which have no FieldIndex. Dates are non-nullable DateTime, so an unset date
 * holds DateTime.MinValue rather than null.
 */
using System;
using Braremex.Domain.Attributes;

namespace Braremex.Domain.Accounting
{
	public class SubContractAccount
	{
		public string LedgerCode { get; set; }

		public string Code { get; set; }

		[FieldIndex(50)]
		public string CertificateType { get; set; }

		[FieldIndex(51)]
		public string CertificateNumber { get; set; }

		[FieldIndex(52)]
		public DateTime CertificateStartDate { get; set; }

		[FieldIndex(53)]
		public DateTime CertificateExpiryDate { get; set; }

		[FieldIndex(54)]
		public string PublicLiabilityCompanyName { get; set; }

		[FieldIndex(55)]
		public string PublicLiabilityPolicyNumber { get; set; }

		[FieldIndex(56)]
		public decimal PublicLiabilityAmount { get; set; }

		[FieldIndex(57)]
		public DateTime PublicLiabilityExpiryDate { get; set; }

		[FieldIndex(58)]
		public string PublicLiabilityEvidence { get; set; }

		[FieldIndex(59)]
		public string EmployersLiabilityCompanyName { get; set; }

		[FieldIndex(60)]
		public string EmployersLiabilityPolicyNumber { get; set; }

		[FieldIndex(61)]
		public decimal EmployersLiabilityAmount { get; set; }

		[FieldIndex(62)]
		public DateTime EmployersLiabilityExpiryDate { get; set; }

		[FieldIndex(63)]
		public string EmployersLiabilityEvidence { get; set; }

		[FieldIndex(64)]
		public string RetentionMethod { get; set; }

		/// <summary>
		/// RetentionRate and RetentionLimit are plain decimals that default to 0; nothing here
		/// checks their range or relates them to RetentionMethod.
		/// </summary>
		[FieldIndex(65)]
		public decimal RetentionRate { get; set; }

		[FieldIndex(66)]
		public decimal RetentionLimit { get; set; }
	    [FieldIndex(67)]
	    public string CertificateUser { get; set; }
	    [FieldIndex(68)]
	    public string CertificateNationalInsuranceNumber { get; set; }
	    [FieldIndex(69)]
	    public string CertificateCompanyReg { get; set; }
	    [FieldIndex(70)]
	    public string CertificateTradingName { get; set; }
	    [FieldIndex(71)]
	    public string CertificateActingFor { get; set; }
    }
}
