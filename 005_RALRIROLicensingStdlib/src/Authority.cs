namespace RALRIRO.Licensing.Stdlib
{
	/// <summary>
	/// The service's authority record, as carried by AddAuthorityResponse.
	/// </summary>
	public sealed class Authority
	{
	}
}
