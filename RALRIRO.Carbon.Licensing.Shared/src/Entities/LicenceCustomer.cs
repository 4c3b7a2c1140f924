/*
 * Cut-down view of a customer inside a licence. It has display and sign-in fields, the storage
 * key, the parent agency and the licensed jobs.
 */
namespace RALRIRO.Carbon.Licensing.Shared.Entities
{
	/// <summary>
	/// A customer that a licence gives access to, with its jobs.
	/// </summary>
	public sealed class LicenceCustomer
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public string DisplayName { get; set; }

		/// <summary>
		/// AgencyId and ParentAgency are set separately, so ParentAgency can be null while AgencyId
		/// holds a value.
		/// </summary>
		public string AgencyId { get; set; }

		public string Info { get; set; }

		public string Logo { get; set; }

		public string Url { get; set; }

		public string SignInLogo { get; set; }

		public string SignInNote { get; set; }

		public int? Sequence { get; set; }

		public string Comment { get; set; }

		public string StorageKey { get; set; }

		public LicenceAgency ParentAgency { get; set; }

		/// <summary>
		/// Starts null until it is filled.
		/// </summary>
		public LicenceJob[] Jobs { get; set; }
	}
}
