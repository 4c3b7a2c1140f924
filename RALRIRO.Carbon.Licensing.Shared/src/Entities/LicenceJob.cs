namespace RALRIRO.Carbon.Licensing.Shared.Entities
{
	/// <summary>
	/// A job that a licence gives access to.
	/// </summary>
	public sealed class LicenceJob
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public string DisplayName { get; set; }

		public string[] VartreeNames { get; set; }

		public string Description { get; set; }

		public string Info { get; set; }

		public string Logo { get; set; }

		public string Url { get; set; }

		public int? Sequence { get; set; }
	}
}
