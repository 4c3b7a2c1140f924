/*
 * Response holding the added Agency and a DbUpdateCount, printed after the base status text.
 */
namespace RALRIRO.Licensing.Stdlib
{
	public sealed class AddAgencyResponse : ResponseBase
	{
		public Agency Agency { get; set; }
		public int DbUpdateCount { get; set; }

		public override string ToString()
		{
			return $"({base.ToString()},{Agency},{DbUpdateCount})";
		}
	}
}
