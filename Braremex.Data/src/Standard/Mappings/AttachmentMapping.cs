/*
 * Maps Attachment onto D_ATTACHMENTS; the type, parent row and file path columns are required,
 * while description and notes may be null.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
  public class AttachmentMapping : EntityTypeConfiguration<Attachment>
  {
    public AttachmentMapping()
    {
      // No column name is set for Id, so EF's convention name Id is used for the key column.
      HasKey(x => x.Id);

      Property(e => e.Type)
        .HasColumnName("OBJ_TYPE")
        .IsRequired();

      Property(e => e.ParentId)
        .HasColumnName("ROW_ID")
        .IsRequired();

      Property(e => e.FilePath)
        .HasColumnName("FILE_PATH")
        .IsRequired();

      Property(e => e.Description)
        .HasColumnName("DESCRIPTION");

      Property(e => e.Notes)
        .HasColumnName("NOTES");

      // IsUrl is left out of the model and is never stored.
      Ignore(x => x.IsUrl);

      ToTable("D_ATTACHMENTS");
    }

  }
}
