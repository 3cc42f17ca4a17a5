/*
 * Maps DistributionDocumentType to MP_DOCTYPE, keyed by its document type code, with three pairs
 * of user-field map and name columns next to the title, comment id and document count.
 */
using Braremex.Domain.Accounting;
using System.Data.Entity.ModelConfiguration;

namespace Braremex.Data.Standard.Mappings
{
    public class DistributionDocumentTypeMapping : EntityTypeConfiguration<DistributionDocumentType>
    {
        public DistributionDocumentTypeMapping()
        {
            // The Code is the key, so each DOCTYPE value must be unique, and Entity Framework will
            // not let it change on an entity it is already tracking.
            HasKey(x => x.Code);
            Property(e => e.Code).IsRequired().HasColumnName("DOCTYPE");
            Property(e => e.Title).IsRequired().HasColumnName("TITLE");
            Property(e => e.CommentId).IsRequired().HasColumnName("COMMID");
            Property(e => e.DocumentCount).HasColumnName("DOCCOUNT");
            Property(x => x.UserFieldMap1).HasColumnName("UFMAP1");
            Property(x => x.UserFieldMap2).HasColumnName("UFMAP2");
            Property(x => x.UserFieldMap3).HasColumnName("UFMAP3");
            Property(x => x.UserFieldName1).HasColumnName("UFNAME1");
            Property(x => x.UserFieldName2).HasColumnName("UFNAME2");
            Property(x => x.UserFieldName3).HasColumnName("UFNAME3");
            // Comment is left out of the model, so only CommentId is loaded and saved, and Comment
            // never comes from this table.
            Ignore(x => x.Comment);
            ToTable("MP_DOCTYPE");
        }
    }
}
