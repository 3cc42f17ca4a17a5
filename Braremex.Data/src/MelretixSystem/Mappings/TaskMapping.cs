/*
 * Configures Entity Framework to map the accounting Task entity onto MELRETIX_TASKS, renaming four
 * properties to upper-case columns.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain.Accounting;
using Task = Braremex.Domain.Accounting.Task;


namespace Braremex.Data.MelretixSystem.Mappings
{
    /// <summary>
    /// Maps Task entities to MELRETIX_TASKS. Id uses EF's default column name.
    /// </summary>
    public class TaskMapping : EntityTypeConfiguration<Task>
    {
        public TaskMapping()
        {
            HasKey(e => e.Id);

            // None of these properties call IsRequired, so whether each may be null follows its
            // property type rather than an explicit rule.
            Property(e => e.UserId).HasColumnName("USERID");
            Property(e => e.TaskDate).HasColumnName("TASKDATE");
            Property(e => e.Text).HasColumnName("TEXT");
            Property(e => e.Hyperlink).HasColumnName("HYPERLINK");

            ToTable("MELRETIX_TASKS");
        }
    }
}
