/*
 * Maps Budget onto M_BUDGET, keyed by Id, renaming four properties to their column names; nothing
 * here is ignored or marked required.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
	public class BudgetMapping : EntityTypeConfiguration<Budget>
	{
		public BudgetMapping()
		{
			HasKey(x => x.Id);

			Property(e => e.Code).HasColumnName("BUDGETCODE");
			Property(e => e.Title).HasColumnName("TITLE");
			Property(e => e.AccessLevel).HasColumnName("ACCESS");
			Property(e => e.Transactional).HasColumnName("TRANSACTIONAL");

			ToTable("M_BUDGET");
		}
	}
}
