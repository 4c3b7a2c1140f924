namespace RALRIRO.Carbon.Licensing.Shared.Entities
{
	/// <summary>
	/// The agency above a licensed customer.
	/// </summary>
	public sealed class LicenceAgency
	{
		public string Id { get; set; }

		public string Name { get; set; }
	}
}
