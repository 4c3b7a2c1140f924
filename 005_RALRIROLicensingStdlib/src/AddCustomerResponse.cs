/*
 * Response holding the added Customer and a DbUpdateCount, printed after the base status text.
 */
namespace RALRIRO.Licensing.Stdlib
{
	public sealed class AddCustomerResponse : ResponseBase
	{
		public Customer Customer { get; set; }
		public int DbUpdateCount { get; set; }

		public override string ToString()
		{
			return $"({base.ToString()},{Customer},{DbUpdateCount})";
		}
	}
}
