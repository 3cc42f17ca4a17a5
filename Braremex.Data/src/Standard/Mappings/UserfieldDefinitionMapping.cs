/*
 * Maps UserfieldDefinition onto M_USERFIELDS and declares its one-to-many link to the account user
 * field values that refer to it.
 */
using System.Data.Entity.ModelConfiguration;

using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
    public class UserfieldDefinitionMapping : EntityTypeConfiguration<UserfieldDefinition>
    {
        public UserfieldDefinitionMapping()
        {
            HasKey(x => x.Id);

            Property(x => x.Title).HasColumnName("TITLE");
            // Only DataTypeBacking is persisted, in DATA_TYPE. DataType is ignored below, so the
            // stored type is read and written through DataTypeBacking.
            Property(x => x.DataTypeBacking).HasColumnName("DATA_TYPE");
            Property(x => x.KeyListCode).HasColumnName("KEYLIST");
            Property(x => x.Description).HasColumnName("DESCRIPTION");
            Property(x => x.LedgerId).HasColumnName("LEDGER_ID");
            // Each AccountUserfieldValue must point to exactly one definition through its
            // UserFieldId foreign key, so a value without a definition cannot be saved.
            HasMany(x => x.AccountUserfieldValues).WithRequired(x => x.UserFieldDefinition).HasForeignKey(x => x.UserFieldId);
            Ignore(x => x.DataType);

            ToTable("M_USERFIELDS");
        }
    }
}
