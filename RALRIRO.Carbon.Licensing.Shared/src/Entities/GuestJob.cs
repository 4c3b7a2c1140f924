namespace RALRIRO.Carbon.Licensing.Shared.Entities
{
	/// <summary>
	/// A job name paired with one variable.
	/// </summary>
	public sealed class GuestJob
	{
		public string JobName { get; set; }

		public string Variable { get; set; }
	}
}
