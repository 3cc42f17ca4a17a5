/*
 * Maps NominalIndex onto D_NOMKEYS, storing NominalCode, IndexCode and Value as NOMINAL, KEYNAME
 * and KEYVALUE.
 */
using System.Data.Entity.ModelConfiguration;

using Braremex.Domain.Accounting;

namespace Braremex.Data.Standard.Mappings
{
    public class NominalIndexMapping : EntityTypeConfiguration<NominalIndex>
    {
        public NominalIndexMapping()
        {
            HasKey(x => x.Id);

            Property(e => e.NominalCode).HasColumnName("NOMINAL");
            Property(e => e.Value).HasColumnName("KEYVALUE");
            Property(e => e.IndexCode).HasColumnName("KEYNAME");
            Property(e => e.CompanyCode).HasColumnName("COMPANYCODE");
            // IndexTitle has no column, so Entity Framework leaves it unset on every loaded row.
            Ignore(x => x.IndexTitle);

            ToTable("D_NOMKEYS");
        }
    }
}
