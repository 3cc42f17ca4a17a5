/*
 * Maps PurchasingDetailAnalysisValue to DP_DETAIL_USERFIELDS: each row stores one required
 * user-field value against a detail id and a user-field id.
 */
using Braremex.Domain.Accounting;
using System.Data.Entity.ModelConfiguration;

namespace Braremex.Data.Standard.Mappings
{
    public class PurchasingDetailAnalysisValueMapping : EntityTypeConfiguration<PurchasingDetailAnalysisValue>
    {
        public PurchasingDetailAnalysisValueMapping()
        {
            HasKey(e => e.Id);
            Property(e => e.Id).IsRequired().HasColumnName("ID");
            Property(e => e.DetailId).IsRequired().HasColumnName("DETAIL_ID");
            Property(e => e.UserFieldId).IsRequired().HasColumnName("USERFIELD_ID");
            Property(e => e.Value).IsRequired().HasColumnName("USERFIELD_VALUE");
            // UserfieldTitle has no column, so it is neither read from nor written to this table.
            Ignore(e => e.UserfieldTitle);
            ToTable("DP_DETAIL_USERFIELDS");
        }
    }
}
