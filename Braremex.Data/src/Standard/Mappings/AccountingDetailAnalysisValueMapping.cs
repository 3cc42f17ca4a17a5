/*
 * Maps AccountingDetailAnalysisValue onto table D_DETAIL_USERFIELDS, keyed by ID, with all four
 * mapped columns marked required.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
  public class AccountingDetailAnalysisValueMapping : EntityTypeConfiguration<AccountingDetailAnalysisValue>
  {
    public AccountingDetailAnalysisValueMapping()
    {
      HasKey(e => e.Id);

      Property(e => e.Id)
        .HasColumnName("ID")
        .IsRequired();

      Property(e => e.DetailId)
        .HasColumnName("DETAIL_ID")
        .IsRequired();

      Property(e => e.UserFieldId)
        .HasColumnName("USERFIELD_ID")
        .IsRequired();

      Property(e => e.Value)
        .HasColumnName("USERFIELD_VALUE")
        .IsRequired();

      // UserfieldTitle has no column here, so EF neither loads nor saves it.
      Ignore(e => e.UserfieldTitle);

      ToTable("D_DETAIL_USERFIELDS");
    }

  }
}
