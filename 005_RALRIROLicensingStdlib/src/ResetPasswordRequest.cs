/*
 * Asks for a password reset by UserName, with a RecoveryEmail and a numeric CallerId.
 */
namespace RALRIRO.Licensing.Stdlib
{
	public sealed class ResetPasswordRequest
	{
		public string UserName { get; set; }
		public string RecoveryEmail { get; set; }
		public int CallerId { get; set; }
	}
}
