/*
 * Maps AccountingDocumentType onto the M_DOCTYPE table, giving each stored property its column and
 * required flag. Four settings are stored through properties whose names end in Backing, while
 * their same-named counterparts are ignored. The database therefore only ever sees the backing
 * values.
 */
using Braremex.Domain.Accounting;
using System.Data.Entity.ModelConfiguration;

namespace Braremex.Data.Standard.Mappings
{
    public class AccountingDocumentTypeMapping : EntityTypeConfiguration<AccountingDocumentType>
    {
        public AccountingDocumentTypeMapping()
        {
            // The key is Id rather than the DOCTYPE code column, so nothing in this mapping makes
            // Code unique.
            HasKey(x => x.Id);

            Property(e => e.Code).IsRequired().HasColumnName("DOCTYPE");
            Property(e => e.Title).IsRequired().HasColumnName("TITLE");
            Property(e => e.RangeType).IsRequired().HasColumnName("RANGETYPE");
            Property(e => e.InitialDetailStatus).IsRequired().HasColumnName("DETAILSTATUS");
            Property(e => e.CurrencyCode).HasColumnName("CURRENCY");
            Property(e => e.AccessLevel).IsRequired().HasColumnName("ACCESS");
            Property(e => e.CommentId).IsRequired().HasColumnName("COMMID");
            Property(e => e.ReversalType).IsRequired().HasColumnName("REVERSAL");
            Property(e => e.ReversalN).IsRequired().HasColumnName("REVERSALN");
            Property(e => e.RecordTurnoverBacking).IsRequired().HasColumnName("SHOWTURNOVER");
            Property(e => e.DocumentCount).IsRequired().HasColumnName("DOCCOUNT");
            Property(e => e.CalculateDiscountsBacking).IsRequired().HasColumnName("CALCDISCOUNTS");
            // The form columns and the balance-check columns have no IsRequired, so whether they
            // can be empty follows their property types.
            Property(e => e.InputForm).HasColumnName("INPUTFORM");
            Property(e => e.RegisterForm).HasColumnName("REGISTERFORM");
            Property(e => e.RegisterPostingOption).IsRequired().HasColumnName("REGISTER");
            Property(e => e.InputAllowedBacking).IsRequired().HasColumnName("INPUTALLOWED");
            Property(e => e.AutoPrintUdiBacking).IsRequired().HasColumnName("AUTOPRINTUDI");
            Property(e => e.OutputForm).HasColumnName("OUTPUTFORM");
            Property(e => e.MinimumBalanceCheckType).HasColumnName("CHECK_MINIMUM_BALANCE");
            Property(e => e.MaximumBalanceCheckType).HasColumnName("CHECK_MAXIMUM_BALANCE");

            // Ignoring these keeps EF from expecting columns of their own. Their stored values
            // live in the Backing properties mapped above under SHOWTURNOVER, CALCDISCOUNTS,
            // INPUTALLOWED and AUTOPRINTUDI.
            Ignore(e => e.RecordTurnover);
            Ignore(e => e.CalculateDiscounts);
            Ignore(e => e.InputAllowed);
            Ignore(e => e.AutoPrintUdi);

            ToTable("M_DOCTYPE");
        }
    }
}
