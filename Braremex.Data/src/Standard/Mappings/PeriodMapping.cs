/*
 * Maps the Period entity onto M_PERIOD, renaming its properties to the table's upper-case columns.
 */
using System.Data.Entity.ModelConfiguration;

using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
    public class PeriodMapping : EntityTypeConfiguration<Period>
    {
        public PeriodMapping()
        {
            // Periods are identified by Id alone rather than by YearCode and Code. This mapping
            // therefore does not stop two rows from sharing the same year and period code.
            HasKey(x => x.Id);

            Property(e => e.YearCode).HasColumnName("YEARCODE");
            Property(e => e.Code).HasColumnName("PERIOD");
            Property(e => e.Title).HasColumnName("TITLE");
            Property(e => e.PeriodEnd).HasColumnName("PERIODEND");
            Property(e => e.AccessLevel).HasColumnName("ACCESS");
            Property(e => e.Mnemonic).HasColumnName("MNEMONIC");
            Property(e => e.CompanyCode).HasColumnName("COMPANYCODE");

            ToTable("M_PERIOD");
        }
    }
}
