/*
 * A customer as the host sees it: the service's customer fields plus Jobs and Users. Job.Customer
 * and User.Customers can point back at it, so these objects can refer to each other in a loop.
 */
using System;

namespace RALRIRO.Carbon.Licensing.Shared.Entities
{
	/// <summary>
	/// A customer with its jobs and the users that name it.
	/// </summary>
	public sealed class Customer
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public string DisplayName { get; set; }

		public string[] CloudCustomerNames { get; set; }

		public string Comment { get; set; }

		public string Corporation { get; set; }

		public DateTime Created { get; set; }

		public int? Credits { get; set; }

		public bool Inactive { get; set; }

		public string Info { get; set; }

		public string Logo { get; set; }

		public string Psw { get; set; }

		public int? Sequence { get; set; }

		public string SignInLogo { get; set; }

		public string SignInNote { get; set; }

		public int? Spent { get; set; }

		public string StorageKey { get; set; }

		public DateTime? Sunset { get; set; }

		public DataLocationType? DataLocation { get; set; }

		/// <summary>
		/// Jobs and Users have no initialiser, so they start null, unlike User's name arrays, which
		/// start empty.
		/// </summary>
		public Job[] Jobs { get; set; }

		public User[] Users { get; set; }
	}
}
