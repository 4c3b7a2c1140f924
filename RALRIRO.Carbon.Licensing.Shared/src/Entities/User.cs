/*
 * A user account as the host sees it. It has the service's user fields plus the Customers and Jobs
 * objects that the name arrays refer to.
 */
using System;

namespace RALRIRO.Carbon.Licensing.Shared.Entities
{
	/// <summary>
	/// A user account; it names its customers in CloudCustomerNames and its jobs in JobNames.
	/// </summary>
	public sealed class User
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public string Email { get; set; }

		/// <summary>
		/// The four name arrays start empty rather than null, so they can be enumerated without a
		/// null check. Roles, Customers and Jobs start null.
		/// </summary>
		public string[] CloudCustomerNames { get; set; } = Array.Empty<string>();

		public string[] JobNames { get; set; } = Array.Empty<string>();

		public string[] VartreeNames { get; set; } = Array.Empty<string>();

		public string[] DashboardNames { get; set; } = Array.Empty<string>();

		/// <summary>
		/// An array here, while the service's User.Roles holds the names joined with commas.
		/// </summary>
		public string[] Roles { get; set; }

		public string Comment { get; set; }

		public DateTime Created { get; set; }

		public DataLocationType? DataLocation { get; set; }

		public string EntityId { get; set; }

		public string Filter { get; set; }

		public bool IsDisabled { get; set; }

		public DateTime? LastLogin { get; set; }

		public int? LoginCount { get; set; }

		public string LoginMacs { get; set; }

		public int? LoginMax { get; set; }

		public int? MaxJobs { get; set; }

		public string MinVersion { get; set; }

		public string Psw { get; set; }

		/// <summary>
		/// Raw bytes here, while the service's User holds PassHash as base-64 text.
		/// </summary>
		public byte[] PassHash { get; set; }

		public string ProviderId { get; set; }

		public int? Sequence { get; set; }

		/// <summary>
		/// Not nullable here, unlike the service's Guid?, so an unset Uid reads as Guid.Empty.
		/// </summary>
		public Guid Uid { get; set; }

		public DateTime? Sunset { get; set; }

		public string Version { get; set; }

		public Customer[] Customers { get; set; }

		public Job[] Jobs { get; set; }
	}
}
