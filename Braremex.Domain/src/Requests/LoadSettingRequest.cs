/*
 * Locates one stored setting by database, setting class, setting name, company and user.
 */
namespace Braremex.Domain.Requests {
   public class LoadSettingRequest {
      public string Database { get; set; }
      public string SettingClass { get; set; }
      public string Setting { get; set; }
      public string Company { get; set; }
      public string UserId { get; set; }
   }
}
