/*
 * Maps SubContractAccount to M_SUBCONTRACT for Entity Framework, keyed on the pair of ledger code
 * and account code. Its columns hold certificate details, public and employers liability insurance
 * details, and retention settings for the account. No property is marked required, so each
 * column's nullability follows its property type.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
   public class SubContractAccountMapping : EntityTypeConfiguration<SubContractAccount>
   {
      public SubContractAccountMapping()
      {
         // The key is composite: two rows may share a LedgerCode or a Code, but not both.
         HasKey(x => new {x.LedgerCode, x.Code});
         // LEDGER and ACCOUNT are the same column names that CoreAccountMapping uses for
         // LedgerCode and Code.
         Property(x => x.LedgerCode).HasColumnName("LEDGER");
         Property(x => x.Code).HasColumnName("ACCOUNT");

         // Certificate columns hold the certificate's type, number and validity dates.
         Property(x => x.CertificateType).HasColumnName("CERTTYPE");
         Property(x => x.CertificateNumber).HasColumnName("CERTNUM");
         Property(x => x.CertificateStartDate).HasColumnName("CERTSTARTDATE");
         Property(x => x.CertificateExpiryDate).HasColumnName("CERTEXPDATE");
         // Public liability insurance columns hold the insurer, policy, amount covered, expiry and
         // evidence.
         Property(x => x.PublicLiabilityCompanyName).HasColumnName("PLINSCOMPNAME");
         Property(x => x.PublicLiabilityPolicyNumber).HasColumnName("PLINSPOLICYNUM");
         Property(x => x.PublicLiabilityAmount).HasColumnName("PLINSAMOUNT");
         Property(x => x.PublicLiabilityExpiryDate).HasColumnName("PLINSEXPDATE");
         Property(x => x.PublicLiabilityEvidence).HasColumnName("PLINSEVIDENCE");
         // Employers liability columns have the same shape as the public liability ones above.
         Property(x => x.EmployersLiabilityCompanyName).HasColumnName("ELINSCOMPNAME");
         Property(x => x.EmployersLiabilityPolicyNumber).HasColumnName("ELINSPOLICYNUM");
         Property(x => x.EmployersLiabilityAmount).HasColumnName("ELINSAMOUNT");
         Property(x => x.EmployersLiabilityExpiryDate).HasColumnName("ELINSEXPDATE");
         Property(x => x.EmployersLiabilityEvidence).HasColumnName("ELINSEVIDENCE");
         // Retention columns hold the method, rate and limit applied to the account.
         Property(x => x.RetentionMethod).HasColumnName("RETMETHOD");
         Property(x => x.RetentionRate).HasColumnName("RETRATE");
         Property(x => x.RetentionLimit).HasColumnName("RETLIMIT");
         // The remaining certificate columns hold the holder's identifying details.
         Property(x => x.CertificateUser).HasColumnName("CERTUSER");
         Property(x => x.CertificateNationalInsuranceNumber).HasColumnName("CERTNINUMBER");
         Property(x => x.CertificateCompanyReg).HasColumnName("CERTCMPYREG");
         Property(x => x.CertificateTradingName).HasColumnName("CERTTRADINGNAME");
         Property(x => x.CertificateActingFor).HasColumnName("CERTACTINGFOR");
         ToTable("M_SUBCONTRACT");
      }
   }
}
