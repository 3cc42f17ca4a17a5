/*
 * Maps ModuleSetting to PSO_SETTINGS as a store of named values, each with an optional Value.
 */
using Braremex.Domain;
using System.Data.Entity.ModelConfiguration;

namespace Braremex.Data.Standard.Mappings
{
    public class ModuleSettingMapping : EntityTypeConfiguration<ModuleSetting>
    {
        public ModuleSettingMapping()
        {
            // A setting is found by all three parts together, so the same setting name can hold a
            // different Value for each module and company.
            this.HasKey(e => new { e.ModuleName, e.CompanyCode, e.SettingName });
            this.Property(e => e.ModuleName).IsRequired().HasColumnName("ModuleName");
            this.Property(e => e.CompanyCode).IsRequired().HasColumnName("CompanyCode");
            this.Property(e => e.SettingName).IsRequired().HasColumnName("SettingName");
            this.Property(e => e.Value).HasColumnName("Value");
            this.ToTable("PSO_SETTINGS");
        }
    }
}
