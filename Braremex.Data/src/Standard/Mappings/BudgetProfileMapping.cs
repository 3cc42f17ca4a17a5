/*
 * Maps BudgetProfile onto M_BUDPROFILE, keyed by Id, storing Code in the PROFILE column alongside
 * TITLE and ENTRYMODE; nothing else is configured.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
	public class BudgetProfileMapping : EntityTypeConfiguration<BudgetProfile>
	{
		public BudgetProfileMapping()
		{
			HasKey(x => x.Id);

			Property(e => e.Code).HasColumnName("PROFILE");
			Property(e => e.Title).HasColumnName("TITLE");
			Property(e => e.EntryMode).HasColumnName("ENTRYMODE");

			ToTable("M_BUDPROFILE");
		}
	}
}
