/*
 * Maps NominalSplit to DD_NOMINALSPLIT: each row ties a document type, number and reference to a
 * nominal code, with optional ledger, account, type, value, rate, company and authorising user,
 * plus ids for the detail, the nominal, the account and the nominal database.
 */
using Braremex.Domain.Accounting;
using System.Data.Entity.ModelConfiguration;

namespace Braremex.Data.Standard.Mappings
{
    public class NominalSplitMapping : EntityTypeConfiguration<NominalSplit>
    {
        public NominalSplitMapping()
        {
            // Id is the only key even though each row also carries a document type, number and
            // reference, so this mapping lets several splits share the same document reference.
            this.HasKey(x => x.Id);
            // UPCOUNT is mapped as an ordinary required column, not as a concurrency token, so
            // Entity Framework does not check it when updating.
            this.Property(e => e.UpdateCount).HasColumnName("UPCOUNT").IsRequired();
            this.Property(e => e.DocumentType).HasColumnName("DOCTYPE").IsRequired();
            this.Property(e => e.DocumentNumber).HasColumnName("DOCNUM").IsRequired();
            this.Property(e => e.ReferenceNumber).HasColumnName("REFNO").IsRequired();
            this.Property(e => e.LedgerCode).HasColumnName("LEDGER");
            this.Property(e => e.NominalCode).HasColumnName("NOMINAL").IsRequired();
            this.Property(e => e.AccountCode).HasColumnName("ACCOUNT");
            this.Property(e => e.Type).HasColumnName("TYPE");
            this.Property(e => e.Value).HasColumnName("VALUE");
            this.Property(e => e.Rate).HasColumnName("RATE");
            this.Property(e => e.CompanyCode).HasColumnName("COMPANYCODE");
            this.Property(e => e.DetailId).HasColumnName("DETAIL_ID").IsRequired();
            this.Property(e => e.NominalId).HasColumnName("NOMINAL_ID").IsRequired();
            this.Property(e => e.AccountId).HasColumnName("ACCOUNT_ID");
            this.Property(e => e.Id).HasColumnName("ID").IsRequired();
            this.Property(e => e.DatabaseId).HasColumnName("NOMINAL_DB_ID").IsRequired();
            this.Property(e => e.AuthUser).HasColumnName("AUTHUSER");

            this.ToTable("DD_NOMINALSPLIT");
        }
    }
}
