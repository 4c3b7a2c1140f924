namespace RALRIRO.Carbon.Licensing.Shared.Entities
{
	/// <summary>
	/// Customers, jobs and users with the ids that link them, for navigation.
	/// </summary>
	public sealed class NavData
	{
		public NavCustomer[] Customers { get; set; }

		public NavJob[] Jobs { get; set; }

		public NavUser[] Users { get; set; }
	}
}
