/*
 * Maps KeyListKey onto D_KEYLISTKEY. IntegerValue, DecimalValue and TextValue are stored in
 * separate columns, alongside the company, parent node and folder columns.
 */
using Braremex.Domain.Accounting;
using System.Data.Entity.ModelConfiguration;

namespace Braremex.Data.Standard.Mappings
{
    public class KeyListKeyMapping : EntityTypeConfiguration<KeyListKey>
    {
        public KeyListKeyMapping()
        {
            HasKey(x => x.Id);

            // KeyListCode uses the KEYLIST column name that KeyListMapping gives to KeyList's key
            // in M_KEYLIST.
            Property(x => x.KeyListCode).HasColumnName("KEYLIST");
            Property(x => x.Code).HasColumnName("KEYLISTKEY");
            Property(x => x.Title).HasColumnName("TITLE");
            Property(x => x.IntegerValue).HasColumnName("KEYLISTNUMBER");
            Property(x => x.DecimalValue).HasColumnName("KEYLISTVALUE");
            Property(x => x.TextValue).HasColumnName("KEYLISTTEXT");
            Property(x => x.CompanyId).HasColumnName("COMPANY_ID");
            Property(x => x.ParentNodeId).HasColumnName("PARENT_NODE_ID");
            Property(x => x.IsFolder).HasColumnName("FOLDER");

            ToTable("D_KEYLISTKEY");
        }
    }
}
