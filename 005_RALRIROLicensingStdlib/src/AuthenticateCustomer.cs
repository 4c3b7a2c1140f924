/*
 * Customer entry within an authentication response, carrying display and branding text, its jobs
 * and its parent agency. AgencyId and ParentAgency are separate properties, and ToString reads the
 * agency values from ParentAgency only.
 */
namespace RALRIRO.Licensing.Stdlib
{
    public sealed class AuthenticateCustomer
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Comment { get; set; }

        public string StorageKey { get; set; }

		public string Corporation { get; set; }

		public string Info { get; set; }

		public string Logo { get; set; }

		public string SignInLogo { get; set; }

		public string SignInNote { get; set; }

		public int? Sequence { get; set; }

		public string AgencyId { get; set; }

		public AuthenticateAgency ParentAgency { get; set; }

		public AuthenticateJob[] Jobs { get; set; }

		/// <summary>
		/// Reads Jobs.Length and ParentAgency members directly, so both must be non-null before
		/// this is called.
		/// </summary>
		public override string ToString()
        {
            return
                $"AuthenticateCustomer({Id},{Name},{DisplayName},{Corporation},{Sequence},#J{Jobs.Length},{ParentAgency.Id},{ParentAgency.Name})";
        }
    }
}
