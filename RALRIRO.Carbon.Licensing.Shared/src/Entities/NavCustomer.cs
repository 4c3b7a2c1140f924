namespace RALRIRO.Carbon.Licensing.Shared.Entities
{
	/// <summary>
	/// A customer in the navigation data.
	/// </summary>
	public sealed class NavCustomer
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public string DisplayName { get; set; }

		public bool Inactive { get; set; }

		public string[] JobIds { get; set; }

		public string[] UserIds { get; set; }
	}
}
