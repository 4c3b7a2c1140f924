/*
 * Job entry listed under an AuthenticateCustomer, with display, branding and URL text, the job's
 * VartreeNames and an IsDirect flag.
 */
namespace RALRIRO.Licensing.Stdlib
{
    public sealed class AuthenticateJob
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
		public string Corporation { get; set; }
		public string Info { get; set; }
		public string Logo { get; set; }
		public string Url { get; set; }

        public string[] VartreeNames { get; set; }

        public bool IsDirect { get; set; }

        public int? Sequence { get; set; }

        /// <summary>
        /// Prints the scalar fields with Description last; Url, Info, Logo and VartreeNames are not
        /// included.
        /// </summary>
        public override string ToString()
        {
            return
                $"AuthenticateJob({Id},{Name},{DisplayName},{Corporation},{Sequence},{IsDirect},{Description})";
        }
    }
}
