namespace RALRIRO.Licensing.Stdlib
{
	/// <summary>
	/// The service's distributor record, as carried by AddDistributorResponse.
	/// </summary>
	public sealed class Distributor
	{
	}
}
