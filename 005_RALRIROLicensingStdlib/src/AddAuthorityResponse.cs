/*
 * Response holding the added Authority and a DbUpdateCount, printed after the base status text.
 */
namespace RALRIRO.Licensing.Stdlib
{
	public sealed class AddAuthorityResponse : ResponseBase
	{
		public Authority Authority { get; set; }
		public int DbUpdateCount { get; set; }

		public override string ToString()
		{
			return $"({base.ToString()},{Authority},{DbUpdateCount})";
		}
	}
}
