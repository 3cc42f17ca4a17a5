/*
 * Maps DocumentRole to MP_DOCUSER, holding whether a user group may create a document type and its
 * initial status.
 */
using Braremex.Domain.Accounting;
using System.Data.Entity.ModelConfiguration;

namespace Braremex.Data.Standard.Mappings
{
    public class DocumentRoleMapping : EntityTypeConfiguration<DocumentRole>
    {
        public DocumentRoleMapping()
        {
            // With this composite key, a group can have only one row for each document type.
            this.HasKey(x => new { x.UserGroup, x.DocumentType });

            this.Property(e => e.UserGroup).HasColumnName("SQSUSERGROUP").IsRequired();
            this.Property(e => e.DocumentType).HasColumnName("DOCTYPE").IsRequired();
            this.Property(e => e.AllowedToCreate).HasColumnName("ALLOWCREATE");
            this.Property(e => e.InitialStatus).HasColumnName("INITIALSTATUS");

            this.ToTable("MP_DOCUSER");
        }
    }
}
