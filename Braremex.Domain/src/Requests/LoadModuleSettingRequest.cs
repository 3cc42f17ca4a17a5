/*
 * Names a module setting and the user it is read for.
 */
namespace Braremex.Domain.Requests {
   public class LoadModuleSettingRequest {
      public string ModuleName { get; set; }
      public string SettingName { get; set; }
      public string UserName { get; set; }
   }
}
