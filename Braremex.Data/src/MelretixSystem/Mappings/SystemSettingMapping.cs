using System.Data.Entity.ModelConfiguration;
using Braremex.Domain;


namespace Braremex.Data.MelretixSystem.Mappings
{
    public class SystemSettingMapping : EntityTypeConfiguration<SystemSetting>
    {
        public SystemSettingMapping()
        {
            // The key uses Key, not Value, so each SETTING in a class has its own key per user.
            HasKey(e => new { e.SettingClass, e.Key, e.UserId });
            Property(e => e.SettingClass).IsRequired().HasColumnName("SETTINGCLASS").HasMaxLength(50);
            // Key is stored in the SETTING column. The 50 limit matches SETTINGCLASS.
            Property(e => e.Key).IsRequired().HasColumnName("SETTING").HasMaxLength(50);
            Property(e => e.Value).IsRequired().HasColumnName("SETTINGVALUE").HasMaxLength(2000);
            Property(e => e.UserId).IsRequired().HasColumnName("USERID").HasMaxLength(24);
            ToTable("MELRETIX_SETTINGS");
        }
    }
}
