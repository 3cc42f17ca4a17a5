/*
 * Maps DocumentStatusRole to DP_DOCUSERSTATUS, storing view, allocation, print and budget-check
 * settings with amount and threshold values for each user group, document type and order
 * processing status.
 */
using Braremex.Domain.Accounting;
using System.Data.Entity.ModelConfiguration;

namespace Braremex.Data.Standard.Mappings
{
    public class DocumentStatusRoleMapping : EntityTypeConfiguration<DocumentStatusRole>
    {
        public DocumentStatusRoleMapping()
        {
            // The three-part key allows at most one settings row for each status of a document
            // type within a group, so saving a second row with the same group, type and status
            // fails.
            this.HasKey(x => new
            {
                x.UserGroup,
                x.DocumentType,
                x.OrderProcessingStatus
            });

            this.Property(e => e.UserGroup).HasColumnName("SQSUSERGROUP").IsRequired();
            this.Property(e => e.DocumentType).HasColumnName("DOCTYPE").IsRequired();
            this.Property(e => e.OrderProcessingStatus).HasColumnName("POPSTATUS").IsRequired();
            this.Property(e => e.ViewDocument).HasColumnName("VIEWDOC");
            this.Property(e => e.AllowAllocation).HasColumnName("ALLOCATE");
            this.Property(e => e.PrintAsDocument).HasColumnName("PRINTDOC");
            this.Property(e => e.BudgetCheck).HasColumnName("BUDGET");
            this.Property(e => e.Amount).HasColumnName("AMOUNT");
            this.Property(e => e.Threshold).HasColumnName("THRESHOLD");
            this.Property(e => e.YearToDateBudgetCheck).HasColumnName("YTD_BUDGET").IsRequired();

            this.ToTable("DP_DOCUSERSTATUS");
        }
    }
}
