/*
 * Carries the user's old password and the new one entered twice, so the two new entries can be
 * compared.
 */
namespace Braremex.Domain.Requests {
   public class ChangePasswordRequest {
      public string UserName { get; set; }
      public string OldPassword { get; set; }
      public string NewPassword { get; set; }
      public string NewPasswordRepeated { get; set; }
   }
}
