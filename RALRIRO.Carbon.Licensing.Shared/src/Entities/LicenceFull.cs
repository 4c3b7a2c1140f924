/*
 * Everything a sign-in hands back: the account, the names it may open, the customers and guest
 * jobs it reaches, its entity, and its login limits and dates.
 */
using System;

namespace RALRIRO.Carbon.Licensing.Shared.Entities
{
	/// <summary>
	/// The licence a sign-in grants: the account, its entity, limits and accessible names.
	/// </summary>
	public sealed class LicenceFull
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public string Email { get; set; }

		public string Comment { get; set; }

		/// <summary>
		/// This is an array here, while the service's User.Roles holds the names joined with
		/// commas.
		/// </summary>
		public string[] Roles { get; set; }

		public string Filter { get; set; }

		/// <summary>
		/// Stored as text, not as the DataLocationType enum that Customer and User use.
		/// </summary>
		public string DataLocation { get; set; }

		public string[] CloudCustomerNames { get; set; }

		public string[] CloudJobNames { get; set; }

		public string[] VartreeNames { get; set; }

		public string[] DashboardNames { get; set; }

		public LicenceCustomer[] Customers { get; set; }

		public GuestJob[] GuestJobs { get; set; }

		public DateTime Created { get; set; }

		public DateTime? Sunset { get; set; }

		/// <summary>
		/// Nullable, and it stays null when no count is known.
		/// </summary>
		public int? DaysRemaining { get; set; }

		public string EntityId { get; set; }

		public string EntityName { get; set; }

		public string EntityType { get; set; }

		public string EntityLogo { get; set; }

		public int? Sequence { get; set; }

		public string LoginMacs { get; set; }

		public int? LoginCount { get; set; }

		public int? LoginMax { get; set; }

		public DateTime? LastLogin { get; set; }

		public bool? Recovered { get; set; }

		public string Version { get; set; }

		public string MinVersion { get; set; }

		/// <summary>
		/// LicensingClient.IsProductKeyValid accepts no key, so holding a ProductKey never lets a
		/// cached licence skip the service.
		/// </summary>
		public string ProductKey { get; set; }
	}
}
