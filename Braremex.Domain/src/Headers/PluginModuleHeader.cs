/*
 * Names a plug-in module and its version, with the version held as text.
 */
using System;

namespace Braremex.Domain.Headers {
   public class PluginModuleHeader {
      public string Name { get; set; }
      public string Version { get; set; }
   }
}
