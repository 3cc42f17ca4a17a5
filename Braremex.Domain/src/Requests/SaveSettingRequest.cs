/*
 * Uses the same keys as LoadSettingRequest (database, class, setting, company, user) plus the
 * string Value to save.
 */
namespace Braremex.Domain.Requests
{
    public class SaveSettingRequest
    {
        public string Database { get; set; }
        public string SettingClass { get; set; }
        public string Setting { get; set; }
        public string Company { get; set; }
        public string UserId { get; set; }
        public string Value { get; set; }
    }
}
