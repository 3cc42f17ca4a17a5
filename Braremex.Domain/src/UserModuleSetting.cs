/*
 * Holds one named module setting value for a company and a particular user name.
 */
namespace Braremex.Domain
{
    public class UserModuleSetting
    {
        public string ModuleName { get; set; }

        public string CompanyCode { get; set; }

        public string SettingName { get; set; }

        public string Value { get; set; }

        public string UserName { get; set; }
    }
}
