/*
 * Maps NameBankInfo onto table D_NAMEBANKINFO, keyed like NameAccount by LedgerCode then Code in
 * columns LEDGER and ACCOUNT, though no relationship between the two is configured here.
 */
using System.Data.Entity.ModelConfiguration;

using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
	public class NameBankInfoMapping: EntityTypeConfiguration<NameBankInfo>
	{
		public NameBankInfoMapping()
		{
			HasKey(x => new {x.LedgerCode, x.Code});

			Property(x => x.LedgerCode).HasColumnName("LEDGER");
			Property(x => x.Code).HasColumnName("ACCOUNT");

			Property(x => x.BankName).HasColumnName("BANKNAME");
			Property(x => x.BankSortCode).HasColumnName("SORTCODE");
			Property(x => x.BankMediaType).HasColumnName("BANKTYPE");
			Property(x => x.BankAccountType).HasColumnName("ACCOUNTTYPE");
			Property(x => x.BankAccountNumber).HasColumnName("ACCOUNTNUMBER");
			// BankTitle uses the column TITLE, not a BANK-prefixed name.
			Property(x => x.BankTitle).HasColumnName("TITLE");
			Property(x => x.BankReference).HasColumnName("USERREF");

			ToTable("D_NAMEBANKINFO");
		}
	}
}
