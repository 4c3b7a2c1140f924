/*
 * Credentials for a borrow authentication by Id, together with the client Mac.
 */
namespace RALRIRO.Licensing.Stdlib
{
    public sealed class BorrowIdAuthenticateRequest
    {
        public BorrowIdAuthenticateRequest()
        {
        }

        public BorrowIdAuthenticateRequest(string id, string password, string mac)
        {
            Id = id;
            Password = password;
            Mac = mac;
        }

        public string Id { get; set; }

        public string Password { get; set; }

        public string Mac { get; set; }

        /// <summary>
        /// Prints Id and Mac only, so Password is kept out of the text.
        /// </summary>
        public override string ToString()
        {
            return $"({Id},{Mac})";
        }
    }
}
