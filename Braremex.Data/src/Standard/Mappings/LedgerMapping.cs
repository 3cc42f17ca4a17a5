/*
 * Maps the Ledger entity onto table M_LEDGER for Entity Framework 6 code-first, keyed by Id, and
 * gives each persisted property an explicit column name and, for strings, a maximum length. The
 * mapping takes effect only after it is added to a DbModelBuilder's configurations when the model
 * is built. Flags are stored through the properties ending in Backing, while their like-named
 * counterparts and Comment are ignored.
 */
using System.Data.Entity.ModelConfiguration;

using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
	public class LedgerMapping: EntityTypeConfiguration<Ledger>
	{
		public LedgerMapping()
		{
			// Id has no HasColumnName, so by convention EF expects a column named Id; Code, mapped
			// to LEDGER, is not part of the key.
			HasKey(x => x.Id);

			Property(x => x.Code).IsRequired().HasColumnName ("LEDGER").HasMaxLength(12);
			Property(x => x.Title).IsRequired().HasColumnName("TITLE").HasMaxLength(40);
			// A length of 1 limits Type, AccountRange, DetailStatus and the three Backing flags to
			// one character, and EF's save-time validation rejects longer strings by default.
			Property(x => x.Type).IsRequired().HasColumnName("TYPE").HasMaxLength(1);
			Property(x => x.NominalCode).HasColumnName("NOMINAL").HasMaxLength(12);
			Property(x => x.AccountRange).IsRequired().HasColumnName("ACCOUNTRANGE").HasMaxLength(1);
			Property(x => x.FromAccount).HasColumnName("FROMACCOUNT").HasMaxLength(12);
			Property(x => x.ToAccount).HasColumnName("TOACCOUNT").HasMaxLength(12);
			Property(x => x.AccessLevel).IsRequired().HasColumnName("ACCESS");
			Property(x => x.CommentId).HasColumnName("COMMID");
			Property(x => x.VatDefaultCountryCode).HasColumnName("VATDEFCTRYCODE").HasMaxLength(2);
			Property(x => x.UpdateCount).IsRequired().HasColumnName("CHANGEREF");
			Property(x => x.AddressFormat).HasColumnName("ADDRESSFORMAT").HasMaxLength(4);
			Property(x => x.DetailStatus).IsRequired().HasColumnName("DETAILSTATUS").HasMaxLength(1);
			Property(x => x.IsExternallyAllocatedBacking).IsRequired().HasColumnName("EXTERNALALLOC").HasMaxLength(1);
			Property(x => x.WriteOffLimit).IsRequired().HasColumnName("WRITEOFFLIMIT");
			Property(x => x.WriteOffDocumentType).HasColumnName("WRITEOFFDOCTYPE").HasMaxLength(4);
			Property(x => x.CurrencyDifferenceDocumentType).HasColumnName("CURRDIFFDOCTYPE").HasMaxLength(4);
			Property(x => x.InputAllowedBacking).IsRequired().HasColumnName("INPUTALLOWED").HasMaxLength(1);
			Property(x => x.UsesAdvancedSearchBacking).IsRequired().HasColumnName("ADVANCEDSEARCH").HasMaxLength(1);
			Property(x => x.Validation).HasColumnName("VALIDATION").HasMaxLength(256);
			Property(x => x.AccountDefaultTab).HasColumnName("ACC_DEFAULT_TAB").HasMaxLength(20);

			Property(x => x.BankDetailsRequired).IsRequired().HasColumnName("BANK_DETAILS_REQUIRED");
			Property(x => x.PaymentTermsRequired).IsRequired().HasColumnName("PAYMENT_TERMS_REQUIRED");

			Property(x => x.RoleView).HasColumnName("ROLE_VIEW").HasMaxLength(12);
			Property(x => x.RoleModify).HasColumnName("ROLE_MODIFY").HasMaxLength(12);
			Property(x => x.RolePost).HasColumnName("ROLE_POST").HasMaxLength(12);
			Property(x => x.RoleViewAccount).HasColumnName("ROLE_VIEW_ACCOUNT").HasMaxLength(12);
			Property(x => x.RoleModifyAccount).HasColumnName("ROLE_MODIFY_ACCOUNT").HasMaxLength(12);
			
			// The column name FLAGS differs from the property name, so raw SQL against M_LEDGER
			// must use FLAGS.
			Property(x => x.DueDateCalculationMode).IsRequired().HasColumnName("FLAGS");

			// Ignored properties get no column, and without these calls EF would try to map them
			// too.
			Ignore(x => x.Comment);
			Ignore(x => x.InputAllowed);
			Ignore(x => x.IsExternallyAllocated);
			Ignore(x => x.UsesAdvancedSearch);

			ToTable("M_LEDGER");
		}
	}
}
