/*
 * Maps Currency onto the M_CURRENCY table, naming the column of each stored property and keeping
 * the Comment object out of the model.
 */
using Braremex.Domain.Accounting;
using System.Data.Entity.ModelConfiguration;

namespace Braremex.Data.Standard.Mappings
{
    public class CurrencyMapping : EntityTypeConfiguration<Currency>
    {
        public CurrencyMapping()
        {
            HasKey(x => x.Id);

            // None of these properties is marked required, so whether each can be null follows its
            // CLR type alone.
            Property(e => e.Code).HasColumnName("CURRENCY");
            Property(e => e.Title).HasColumnName("TITLE");
            Property(e => e.AccessLevel).HasColumnName("ACCESS");
            Property(e => e.CommentId).HasColumnName("COMMID");
            Property(e => e.Symbol).HasColumnName("SYMBOL");
            Property(e => e.DisplayDecimals).HasColumnName("DISPLAYDECIMALS");
            Property(e => e.RateDecimals).HasColumnName("RATEDECIMALS");

            Ignore(e => e.Comment);

            ToTable("M_CURRENCY");
        }
    }
}
