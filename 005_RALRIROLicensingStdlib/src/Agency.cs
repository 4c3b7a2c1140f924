namespace RALRIRO.Licensing.Stdlib
{
	/// <summary>
	/// The service's agency record, as carried by AddAgencyResponse.
	/// </summary>
	public sealed class Agency
	{
	}
}
