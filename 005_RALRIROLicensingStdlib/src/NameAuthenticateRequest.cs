/*
 * Credentials for authenticating by Name. The three-argument constructor lets Mac be omitted,
 * leaving it null, and the parameterless constructor leaves all three properties null.
 */
namespace RALRIRO.Licensing.Stdlib
{
    public sealed class NameAuthenticateRequest
    {
        public NameAuthenticateRequest() { }

        public NameAuthenticateRequest(string name, string password, string mac = null)
        {
            Name = name;
            Password = password;
            Mac = mac;
        }

        public string Name { get; set; }

        public string Password { get; set; }

        public string Mac { get; set; }

		public override string ToString()
        {
            // Mac and the password are left out of this output.
            return $"({Name})";
        }
    }
}
