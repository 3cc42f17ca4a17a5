/*
 * Maps InterimDocument onto the M_INTERIMDOC table, giving each listed property its column name
 * and leaving Comment unmapped.
 */
using System.Data.Entity.ModelConfiguration;

using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
    public class InterimDocumentMapping : EntityTypeConfiguration<InterimDocument>
    {
        public InterimDocumentMapping()
        {
            HasKey(x => x.Id);

            Property(e => e.DocumentType).HasColumnName("TYPE");
            Property(e => e.DocumentNumber).HasColumnName("DOCNUM");
            Property(e => e.DocumentDate).HasColumnName("DOCDATE");
            Property(e => e.UserId).HasColumnName("USERID");
            Property(e => e.AuthUser).HasColumnName("AUTHUSER");
            Property(e => e.AuthStatus).HasColumnName("AUTHSTATUS");
            // Information is stored in INFO1. That is the same column name the detail mapping uses
            // for Information1, but the two columns live in different tables.
            Property(e => e.Information).HasColumnName("INFO1");
            Property(e => e.AccountingDocumentId).HasColumnName("ACCDOC_ID");
            Property(e => e.IsClosed).HasColumnName("CLOSED");
            Property(e => e.CommentId).HasColumnName("COMMID");
            Property(e => e.NominalId).HasColumnName("NOMINAL_ID");
            Property(e => e.AccountId).HasColumnName("ACCOUNT_ID");
            // Comment is not part of the model; the persisted link is CommentId in COMMID, so
            // Entity Framework leaves Comment unset when loading.
            Ignore(x => x.Comment);

            ToTable("M_INTERIMDOC");
        }
    }
}
