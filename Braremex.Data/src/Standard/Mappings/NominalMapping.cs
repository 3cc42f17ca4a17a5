/*
 * Maps the Nominal entity onto table M_NOMINAL, keyed by Id, and sets column names, lengths and
 * required flags for each property. Flags are stored through ExternalAllocationBacking and
 * InputAllowedBacking, while ExternalAllocation, InputAllowed and Comment are ignored. The ledger
 * is held both as LedgerCode and as LedgerId, but no relationship to Ledger is configured here, so
 * EF treats both as plain columns.
 */
using System.Data.Entity.ModelConfiguration;

using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
	public class NominalMapping: EntityTypeConfiguration<Nominal>
	{
		public NominalMapping()
		{
			// As in LedgerMapping, Id has no column name set, so EF maps it to a column named Id.
			HasKey(x => x.Id);

			Property(e => e.Code).IsRequired().HasColumnName("NOMINAL").HasMaxLength(12);
			Property(e => e.Title).IsRequired().HasColumnName("TITLE").HasMaxLength(40);
			// LedgerCode (the 12-character code) and LedgerId both refer to a ledger.
			// Keep both in step when you set either one.
			Property(e => e.LedgerCode).HasColumnName("LEDGER").HasMaxLength(12);
			Property(e => e.Type).IsRequired().HasColumnName("TYPE").HasMaxLength(1);
			Property(e => e.LastAllocationNumber).HasColumnName("ALLOCATION");
			Property(e => e.DetailStatus).IsRequired().HasColumnName("DETAILSTATUS").HasMaxLength(1);
			Property(e => e.ExternalAllocationBacking).IsRequired().HasColumnName("EXTERNALALLOC").HasMaxLength(1);
			Property(e => e.ShowUserValue).IsRequired().HasColumnName("SHOWUSERVALUE").HasMaxLength(1);
			Property(e => e.CurrencyCode).HasColumnName("CURRENCY").HasMaxLength(12);
			// Unlike in LedgerMapping, AccessLevel is not marked required here.
			Property(e => e.AccessLevel).HasColumnName("ACCESS");
			Property(e => e.CommentId).HasColumnName("COMMID");
			Property(e => e.InputAllowedBacking).IsRequired().HasColumnName("INPUTALLOWED").HasMaxLength(1);
			Property(e => e.CompanyCode).IsRequired().HasColumnName("COMPANYCODE").HasMaxLength(12);
			// Analysis1 to Analysis7 allow 8 characters but Analysis8 to Analysis10 allow 20, so a
			// value that is valid in one group can fail validation in the other.
			Property(e => e.Analysis1).HasColumnName("NOMAN1").HasMaxLength(8);
			Property(e => e.Analysis2).HasColumnName("NOMAN2").HasMaxLength(8);
			Property(e => e.Analysis3).HasColumnName("NOMAN3").HasMaxLength(8);
			Property(e => e.Analysis4).HasColumnName("NOMAN4").HasMaxLength(8);
			Property(e => e.Analysis5).HasColumnName("NOMAN5").HasMaxLength(8);
			Property(e => e.Analysis6).HasColumnName("NOMAN6").HasMaxLength(8);
			Property(e => e.Analysis7).HasColumnName("NOMAN7").HasMaxLength(8);
			Property(e => e.Analysis8).HasColumnName("NOMAN8").HasMaxLength(20);
			Property(e => e.Analysis9).HasColumnName("NOMAN9").HasMaxLength(20);
			Property(e => e.Analysis10).HasColumnName("NOMAN10").HasMaxLength(20);
			Property(e => e.Profile).HasColumnName("PROFILE").HasMaxLength(12);
			Property(e => e.LedgerId).HasColumnName("LEDGER_ID");
			// The balance check flag and both limits are required, so each save must carry values
			// for all three.
			Property(e => e.UseBalanceCheck).HasColumnName("USE_BALANCE_CHECK").IsRequired();
			Property(e => e.MinimumBalance).HasColumnName("MINIMUM_BALANCE").IsRequired();
			Property(e => e.MaximumBalance).HasColumnName("MAXIMUM_BALANCE").IsRequired();

			Property(x => x.RoleView).HasColumnName("ROLE_VIEW").HasMaxLength(12);
			Property(x => x.RoleModify).HasColumnName("ROLE_MODIFY").HasMaxLength(12);
			Property(x => x.RoleAddLedger).HasColumnName("ROLE_ADD_LEDGER").HasMaxLength(12);
			Property(x => x.RolePost).HasColumnName("ROLE_POST").HasMaxLength(12);

			Property(x => x.UserFieldSetId).HasColumnName("USERFIELD_SET_ID");

			// These properties have no column in M_NOMINAL, and removing an Ignore makes EF try to
			// map that property too.
			Ignore(x => x.Comment);
			Ignore(x => x.InputAllowed);
			Ignore(x => x.ExternalAllocation);

			ToTable("M_NOMINAL");
		}
	}
}
