/*
 * A job with both its CustomerId and a Customer object, plus the users who may open it. Name is
 * the job's container name, as in the service record.
 */
using System;

namespace RALRIRO.Carbon.Licensing.Shared.Entities
{
	/// <summary>
	/// A job of one customer, with the users that may open it.
	/// </summary>
	public sealed class Job
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public string DisplayName { get; set; }

		public int? Cases { get; set; }

		public DateTime Created { get; set; }

		/// <summary>
		/// Customer and CustomerId are separate properties, and nothing in this class keeps them
		/// matching.
		/// </summary>
		public Customer Customer { get; set; }

		public string CustomerId { get; set; }

		public bool DashboardsFirst { get; set; }

		public string Description { get; set; }

		public bool Inactive { get; set; }

		public string Info { get; set; }

		public bool IsMobile { get; set; }

		public string Logo { get; set; }

		public DateTime? LastUpdate { get; set; }

		public int? Sequence { get; set; }

		public string Url { get; set; }

		public string[] VartreeNames { get; set; }

		/// <summary>
		/// Starts null until it is filled.
		/// </summary>
		public User[] Users { get; set; }
	}
}
