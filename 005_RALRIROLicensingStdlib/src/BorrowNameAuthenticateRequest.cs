/*
 * Credentials for a borrow authentication by Name, together with the client Mac.
 */
namespace RALRIRO.Licensing.Stdlib
{
    public sealed class BorrowNameAuthenticateRequest
    {
        public BorrowNameAuthenticateRequest()
        {
        }

        public BorrowNameAuthenticateRequest(string name, string password, string mac)
        {
            Name = name;
            Password = password;
            Mac = mac;
        }

        public string Name { get; set; }

        public string Password { get; set; }

        public string Mac { get; set; }

        /// <summary>
        /// Prints Name and Mac only, so Password is kept out of the text.
        /// </summary>
        public override string ToString()
        {
            return $"({Name},{Mac})";
        }
    }
}
