/*
 * Holds one named setting value for a module within a company.
 */
namespace Braremex.Domain
{
    public class ModuleSetting
    {
        public string ModuleName { get; set; }

        public string CompanyCode { get; set; }

        public string SettingName { get; set; }

        public string Value { get; set; }
    }
}
