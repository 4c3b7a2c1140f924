/*
 * Response holding the added Distributor and a DbUpdateCount, printed after the base status text.
 */
namespace RALRIRO.Licensing.Stdlib
{
    public sealed class AddDistributorResponse : ResponseBase
    {
        public Distributor Distributor { get; set; }
        public int DbUpdateCount { get; set; }

		public override string ToString()
		{
			return $"({base.ToString()},{Distributor},{DbUpdateCount})";
		}
	}
}
