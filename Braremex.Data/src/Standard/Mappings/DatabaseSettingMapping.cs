/*
 * Maps DatabaseSetting to MELRETIX_SETTINGS for Entity Framework, making every column required and
 * capping each one's length.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain;

namespace Braremex.Data.Standard.Mappings
{
   public class DatabaseSettingMapping : EntityTypeConfiguration<DatabaseSetting>
   {
      public DatabaseSettingMapping()
      {
         // With a four-part composite key, one setting name can hold separate values per class,
         // company and user; two rows may not share all four parts.
         HasKey(e => new { e.SettingClass, e.Key, e.CompanyCode, e.Username });

         Property(e => e.SettingClass).IsRequired().HasColumnName("SETTINGCLASS").HasMaxLength(50);
         Property(e => e.Key).IsRequired().HasColumnName("SETTING").HasMaxLength(50);
         // Value allows up to 2000 characters, far more than the 50 allowed for the class and key
         // columns.
         Property(e => e.Value).IsRequired().HasColumnName("SETTINGVALUE").HasMaxLength(2000);
         Property(e => e.CompanyCode).IsRequired().HasColumnName("COMPANYCODE").HasMaxLength(12);
         Property(e => e.Username).IsRequired().HasColumnName("USERID").HasMaxLength(24);

         ToTable("MELRETIX_SETTINGS");
      }
   }
}
