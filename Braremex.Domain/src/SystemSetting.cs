/*
 * Holds one keyed setting value within a setting class, for a user id.
 */
namespace Braremex.Domain
{
    public class SystemSetting
    {
        public string SettingClass { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }

        public string UserId { get; set; }
    }
}
