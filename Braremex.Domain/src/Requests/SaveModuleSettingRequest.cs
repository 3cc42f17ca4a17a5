/*
 * Names a module setting and its user, with the value held as object so that any type fits.
 */
namespace Braremex.Domain.Requests {
   public class SaveModuleSettingRequest {
      public string ModuleName { get; set; }
      public string SettingName { get; set; }
      public string UserName { get; set; }
      public object Value { get; set; }
   }
}
