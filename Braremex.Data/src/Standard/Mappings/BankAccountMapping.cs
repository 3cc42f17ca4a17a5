/*
 * Maps BankAccount onto M_BANKACCT, storing each property in its own renamed column; Comment and
 * InputAllowed are ignored and never reach the table.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
	public class BankAccountMapping : EntityTypeConfiguration<BankAccount>
	{
		public BankAccountMapping()
		{
			HasKey(x => x.Id);

			Property(e => e.Code).HasColumnName("BANKACCT");
			Property(e => e.Title).HasColumnName("TITLE");
			Property(e => e.NominalCode).HasColumnName("NOMINAL");
			Property(e => e.AccountCode).HasColumnName("ACCOUNT");
			Property(e => e.SortCode).HasColumnName("SORTCODE");
			Property(e => e.Balance).HasColumnName("BALANCE");
			Property(e => e.LastSheet).HasColumnName("LASTSHEET");
			Property(e => e.Type).HasColumnName("BANKTYPE");
			Property(e => e.AccessLevel).HasColumnName("ACCESS");
			Property(e => e.CommentId).HasColumnName("COMMID");
			// INPUTALLOWED is stored through InputAllowedBacking; InputAllowed itself is ignored
			// below so that Entity Framework does not map a second column for the same data.
			Property(e => e.InputAllowedBacking).HasColumnName("INPUTALLOWED");
			Property(e => e.CompanyCode).HasColumnName("COMPANYCODE");

			// Only CommentId is persisted, so this mapping never fills in the Comment member.
			Ignore(x => x.Comment);
			Ignore(x => x.InputAllowed);

			ToTable("M_BANKACCT");
		}
	}
}
