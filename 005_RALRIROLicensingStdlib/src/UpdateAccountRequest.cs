/*
 * Updates a user's UserName, Comment and Email, finding the account by the string UserId.
 */
namespace RALRIRO.Licensing.Stdlib
{
	public sealed class UpdateAccountRequest
	{
		public string UserId { get; set; }

		public string UserName { get; set; }

		public string Comment { get; set; }

		public string Email { get; set; }
	}
}
