/*
 * Maps UserfieldSetEntry onto D_USERFIELD_SETS; each row places one user field in a set by SetId
 * and UserFieldId.
 */
using System.Data.Entity.ModelConfiguration;

using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
    public class UserfieldSetEntryMapping : EntityTypeConfiguration<UserfieldSetEntry>
    {
        public UserfieldSetEntryMapping()
        {
            // The entry is keyed by its own Id, so this mapping alone does not stop the same user
            // field from being added to a set twice.
            HasKey(x => x.Id);

            Property(x => x.SetId).HasColumnName("SET_ID");
            Property(x => x.UserFieldId).HasColumnName("USERFIELD_ID");
            Property(x => x.IsMandatory).HasColumnName("MANDATORY");
            Property(x => x.Visibility).HasColumnName("VISIBILITY");

            ToTable("D_USERFIELD_SETS");
        }
    }
}
