/*
 * Maps the Comment entity to the M_COMMENTS table for Entity Framework, storing Id as the key in
 * COMMID alongside the comment text.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Infrastructure.Annotations;
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
   public class CommentMapping : System.Data.Entity.ModelConfiguration.EntityTypeConfiguration<Comment>
   {
      public CommentMapping()
      {
         HasKey(x => x.Id);

         Property(x => x.Id).IsRequired().HasColumnName("COMMID");
         // IsRequired makes COMMTEXT non-nullable, so saving a Comment whose Text is null fails
         // validation.
         Property(e => e.Text).IsRequired().HasColumnName("COMMTEXT");

         ToTable("M_COMMENTS");
      }
   }
}
