/*
 * Maps Commitment onto M_COMMITMENTS, keyed by ID, and translates each property to its short
 * column name.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
  public class CommitmentMapping : EntityTypeConfiguration<Commitment>
  {
    public CommitmentMapping()
    {
      HasKey(x => x.Id);

      Property(e => e.Id)
        .HasColumnName("ID")
        .IsRequired();

      Property(e => e.ReferenceNumber)
        .HasColumnName("REFNO")
        .IsRequired();

      Property(e => e.DocumentNumber)
        .HasColumnName("DOCNUM")
        .IsRequired();

      // LEDGER and ACCOUNT are the only columns here without IsRequired, so they may hold null
      // wherever the property types allow it.
      Property(e => e.LedgerCode)
        .HasColumnName("LEDGER");

      Property(e => e.NominalCode)
        .HasColumnName("NOMINAL")
        .IsRequired();

      Property(e => e.AccountCode)
        .HasColumnName("ACCOUNT");

      Property(e => e.YearCode)
        .HasColumnName("YEARCODE")
        .IsRequired();

      Property(e => e.PeriodCode)
        .HasColumnName("PERIOD")
        .IsRequired();

      // COMMITVAL is required, so every saved commitment row must carry a value.
      Property(e => e.CommitmentValue)
        .HasColumnName("COMMITVAL")
        .IsRequired();

      Property(e => e.DocumentType)
        .HasColumnName("DOCTYPE")
        .IsRequired();

      Property(e => e.NominalId)
       .HasColumnName("NOMINAL_ID")
       .IsRequired();

      Property(e => e.CompanyCode)
        .HasColumnName("COMPANYCODE")
        .IsRequired();

      // StandardDataContext only applies this class when it is registered as the second type
      // argument of a StandardDataMapping in the mapping collection.
      ToTable("M_COMMITMENTS");
    }

  }
}
