/*
 * Maps AccountPaymentTerm onto D_NAMETERMS, with one renamed column per property. None of them is
 * marked required, so whether each column may be null follows the property's own type.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
	public class AccountPaymentTermMapping : EntityTypeConfiguration<AccountPaymentTerm>
	{
		public AccountPaymentTermMapping()
		{
			// Id gets no column name in this mapping, so its column name comes from the model's
			// conventions.
			HasKey(x => x.Id);

			Property(e => e.LedgerCode).HasColumnName("LEDGER");
			Property(e => e.AccountCode).HasColumnName("ACCOUNT");
			Property(e => e.Terms).HasColumnName("TERMS");
			Property(e => e.TermMonths).HasColumnName("TERMMONTHS");
			Property(e => e.TermDays).HasColumnName("TERMDAYS");
			Property(e => e.TermRate).HasColumnName("TERMRATE");
			Property(e => e.TermType).HasColumnName("TERMTYPE");
			Property(e => e.ProfileCode).HasColumnName("PROFILE");
			Property(e => e.Title).HasColumnName("TITLE");
			Property(e => e.GracePeriod).HasColumnName("GRACEPERIOD");
			Property(e => e.WriteOffType).HasColumnName("WRITEOFFTYPE");
			Property(e => e.WriteOffValue).HasColumnName("WRITEOFFVALUE");
			Property(e => e.CompanyCode).HasColumnName("COMPANYCODE");
			// The property is DiscountNominalCode, but its column is DISCOUNT_NOMINAL, without the
			// "Code" suffix.
			Property(e => e.DiscountNominalCode).HasColumnName("DISCOUNT_NOMINAL");

			ToTable("D_NAMETERMS");
		}
	}
}
