/*
 * Maps DocumentSecurity to D_DOCUMENTSECURITY, tying a user group and document type to an
 * interface and an allowed-access value, with an optional company code.
 */
using Braremex.Domain.Accounting;
using System.Data.Entity.ModelConfiguration;

namespace Braremex.Data.Standard.Mappings
{
    public class DocumentSecurityMapping : EntityTypeConfiguration<DocumentSecurity>
    {
        public DocumentSecurityMapping()
        {
            // Id is the key but gets no explicit column name, so Entity Framework's default naming
            // maps it to a column called Id.
            this.HasKey(x => x.Id);
            this.Property(e => e.UserGroup).IsRequired().HasColumnName("USERGROUP");
            this.Property(e => e.DocumentType).IsRequired().HasColumnName("DOCUMENT_TYPE");
            this.Property(e => e.UserDefinedInterface).IsRequired().HasColumnName("UDI");
            this.Property(e => e.AllowedAccess).IsRequired().HasColumnName("ALLOWED_ACCESS");
            this.Property(e => e.CompanyCode).HasColumnName("COMPANYCODE");

            this.ToTable("D_DOCUMENTSECURITY");
        }
    }
}
