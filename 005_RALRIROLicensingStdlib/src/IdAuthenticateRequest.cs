/*
 * Credentials for authenticating by Id. The three-argument constructor lets Mac be omitted,
 * leaving it null, and the parameterless constructor leaves all three properties null.
 */
namespace RALRIRO.Licensing.Stdlib
{
    public sealed class IdAuthenticateRequest
    {
        public IdAuthenticateRequest() { }

        public IdAuthenticateRequest(string id, string password, string mac = null)
        {
            Id = id;
            Password = password;
            Mac = mac;
        }

        public string Id { get; set; }

        public string Password { get; set; }

        public string Mac { get; set; }

        public override string ToString()
        {
            // Mac and the password are left out of this output.
            return $"({Id})";
        }
    }
}
