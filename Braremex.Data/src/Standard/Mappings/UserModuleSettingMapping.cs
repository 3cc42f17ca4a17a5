/*
 * Maps per-user module settings onto PSO_USER_SETTINGS with a four-part composite key, so each row
 * holds one named setting for a given module, company and user.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain;


namespace Braremex.Data.Standard.Mappings
{
    public class UserModuleSettingMapping : EntityTypeConfiguration<UserModuleSetting>
    {
        public UserModuleSettingMapping()
        {
            // EF takes composite key values in this order, for example in Find; Value is the only
            // optional column.
            HasKey(e => new { e.ModuleName, e.CompanyCode, e.UserName, e.SettingName });
            Property(e => e.ModuleName).IsRequired().HasColumnName("ModuleName");
            Property(e => e.CompanyCode).IsRequired().HasColumnName("CompanyCode");
            Property(e => e.UserName).IsRequired().HasColumnName("UserId");
            Property(e => e.SettingName).IsRequired().HasColumnName("SettingName");
            Property(e => e.Value).HasColumnName("Value");

            ToTable("PSO_USER_SETTINGS");
        }
    }
}
