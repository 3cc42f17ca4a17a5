/*
 * Maps TaxAccount onto table M_TAXACCOUNT with the same LedgerCode-then-Code key on LEDGER and
 * ACCOUNT as NameAccount, plus the tax start and end dates, the status and the automatic setting.
 */
using System.Data.Entity.ModelConfiguration;

using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
	public class TaxAccountMapping: EntityTypeConfiguration<TaxAccount>
	{
		public TaxAccountMapping()
		{
			HasKey(x => new {x.LedgerCode, x.Code});

			Property(x => x.LedgerCode).HasColumnName("LEDGER");
			Property(x => x.Code).HasColumnName("ACCOUNT");
			Property(x => x.TaxStartDate).HasColumnName("STARTDATE");
			Property(x => x.TaxEndDate).HasColumnName("ENDDATE");
			Property(x => x.TaxStatus).HasColumnName("TAXSTATUS");
			Property(x => x.TaxAutomatic).HasColumnName("AUTOMATIC");

			ToTable("M_TAXACCOUNT");
		}
	}
}
