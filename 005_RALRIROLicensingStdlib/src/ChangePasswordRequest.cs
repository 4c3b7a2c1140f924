/*
 * Carries a user's Id with the old and new password for a password change.
 */
namespace RALRIRO.Licensing.Stdlib
{
	public sealed class ChangePasswordRequest
	{
		public string UserId { get; set; }
		public string OldPassword { get; set; }
		public string NewPassword { get; set; }
	}
}
