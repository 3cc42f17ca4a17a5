/*
 * Maps UserfieldSet onto M_USERFIELD_SETS, storing Name as SET_NAME and Description as
 * DESCRIPTION.
 */
using System.Data.Entity.ModelConfiguration;

using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
    public class UserfieldSetMapping : EntityTypeConfiguration<UserfieldSet>
    {
        public UserfieldSetMapping()
        {
            // This mapping configures no relationship to set entries. Entries point to a set only
            // through their SetId column.
            HasKey(x => x.Id);

            Property(x => x.Name).HasColumnName("SET_NAME");
            Property(x => x.Description).HasColumnName("DESCRIPTION");

            ToTable("M_USERFIELD_SETS");
        }
    }
}
