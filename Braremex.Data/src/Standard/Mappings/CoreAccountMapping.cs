/*
 * Maps CoreAccount to the M_ACCOUNT table for Entity Framework, pairing each stored property with
 * a column, linking the account to its user-field rows, and keeping three computed or wrapper
 * properties out of the model.
 */
using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
   public class CoreAccountMapping : System.Data.Entity.ModelConfiguration.EntityTypeConfiguration<CoreAccount>
   {
      public CoreAccountMapping()
      {
         HasKey(x => x.Id);

         Property(x => x.Id).HasColumnName("ID");
         Property(x => x.LedgerCode).HasColumnName("LEDGER");
         Property(x => x.Code).HasColumnName("ACCOUNT");

         Property(x => x.Title).HasColumnName("TITLE");
         Property(x => x.Type).HasColumnName("TYPE");
         Property(x => x.LastAllocationNumber).HasColumnName("ALLOCATION");
         Property(x => x.DetailStatus).HasColumnName("DETAILSTATUS");
         Property(x => x.ExternalAllocationBacking).HasColumnName("EXTERNALALLOC");
         Property(x => x.CurrencyCode).HasColumnName("CURRENCY");
         Property(x => x.AccessLevel).HasColumnName("ACCESS");
         Property(x => x.CommentId).HasColumnName("COMMID");
         Property(x => x.InputAllowedBacking).HasColumnName("INPUTALLOWED");

         // LedgerId is mapped to its own column, separate from LedgerCode in LEDGER.
         Property(x => x.LedgerId).HasColumnName("LEDGER_ID");

         Property(x => x.RoleView).HasColumnName("ROLE_VIEW");
         Property(x => x.RoleModify).HasColumnName("ROLE_MODIFY");
         Property(x => x.RolePost).HasColumnName("ROLE_POST");

         // One account owns many user-field rows; each row must have an account, joined through
         // its AccountId foreign key, with Account as the navigation back.
         HasMany(x => x.UserFields).WithRequired(x => x.Account).HasForeignKey(x => x.AccountId);

         // These three properties are excluded, so EF neither reads nor writes them; only
         // CommentId and the two Backing properties reach the table.
         Ignore(x => x.Comment);
         Ignore(x => x.InputAllowed);
         Ignore(x => x.UseExternalAllocation);

         ToTable("M_ACCOUNT");
      }
   }
}
