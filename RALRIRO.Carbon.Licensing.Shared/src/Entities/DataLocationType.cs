namespace RALRIRO.Carbon.Licensing.Shared.Entities
{
	/// <summary>
	/// Where a customer's or user's data lives. The members and their order are those of the
	/// licensing service's own DataLocationType, since values are cast between the two.
	/// </summary>
	public enum DataLocationType
	{
		Server,
		Cloud,
		Desktop,
		UPLOAD
	}
}
