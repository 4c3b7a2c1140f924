/*
 * Response holding the added Job and a DbUpdateCount, printed after the base status.
 */
namespace RALRIRO.Licensing.Stdlib
{
	public sealed class AddJobResponse : ResponseBase
	{
		public Job Job { get; set; }
		public int DbUpdateCount { get; set; }

		public override string ToString()
		{
			return $"({base.ToString()},{Job},{DbUpdateCount})";
		}
	}
}
