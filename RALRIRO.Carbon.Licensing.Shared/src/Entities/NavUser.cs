namespace RALRIRO.Carbon.Licensing.Shared.Entities
{
	/// <summary>
	/// A user in the navigation data.
	/// </summary>
	public sealed class NavUser
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public string Email { get; set; }

		public bool IsDisabled { get; set; }

		public string[] CustomerIds { get; set; }

		public string[] JobIds { get; set; }
	}
}
