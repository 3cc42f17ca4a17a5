/*
 * Names a module and the list of user names to be its named users.
 */
using System.Collections.Generic;

namespace Braremex.Domain.Requests {
   public class UpdateNamedUsersRequest {
      public string ModuleName { get; set; }
      public List<string> NamedUsers { get; set; }
   }
}
