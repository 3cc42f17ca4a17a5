/*
 * Holds one keyed setting value within a setting class, scoped by company code and user name.
 */
namespace Braremex.Domain
{
    public class DatabaseSetting
    {
        public string SettingClass { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }

        public string CompanyCode { get; set; }

        public string Username { get; set; }
    }
}
