/*
 * Response holding the added User and a DbUpdateCount, printed after the base status.
 */
namespace RALRIRO.Licensing.Stdlib
{
	public sealed class AddUserResponse : ResponseBase
	{
		public User User { get; set; }
		public int DbUpdateCount { get; set; }

		public override string ToString()
		{
			return $"({base.ToString()},{User},{DbUpdateCount})";
		}
	}
}
