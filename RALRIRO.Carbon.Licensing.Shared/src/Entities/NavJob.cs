namespace RALRIRO.Carbon.Licensing.Shared.Entities
{
	/// <summary>
	/// A job in the navigation data.
	/// </summary>
	public sealed class NavJob
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public string DisplayName { get; set; }

		public bool Inactive { get; set; }

		public string[] VartreeNames { get; set; }

		public string CustomerId { get; set; }

		public string[] UserIds { get; set; }
	}
}
