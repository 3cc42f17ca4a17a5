/*
 * Identifies a user for a password change, with the MustChange and ForceExpire flags.
 */
namespace Braremex.Domain.Requests {
   public class ChangeUsersPasswordRequest {
      public string UserId { get; set; }
      public bool MustChange { get; set; }
      public bool ForceExpire { get; set; }
   }
}
