/*
 * Maps the AccountIndex entity onto the D_ACCTKEYS table for Entity Framework, binding four
 * required columns and leaving Title out of the store.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
	public class AccountIndexMapping : EntityTypeConfiguration<AccountIndex>
	{
		public AccountIndexMapping()
		{
			HasKey(x => x.Id);

			// IsRequired makes Entity Framework reject a null here when it validates before
			// saving, and marks the column as non-nullable.
			Property(e => e.LedgerCode).HasColumnName("LEDGER").IsRequired();
			Property(e => e.AccountCode).HasColumnName("ACCOUNT").IsRequired();
			Property(e => e.Value).HasColumnName("KEYVALUE").IsRequired();
			Property(e => e.IndexCode).HasColumnName("KEYNAME").IsRequired();

			// Title is never read from or written to the table.
			Ignore(x => x.Title);

			ToTable("D_ACCTKEYS");
		}
	}
}
