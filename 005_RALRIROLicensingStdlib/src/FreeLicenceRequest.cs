/*
 * Asks to free a licence by client identifier, optionally with the client Mac.
 */
namespace RALRIRO.Licensing.Stdlib
{
    public sealed class FreeLicenceRequest
    {
        public FreeLicenceRequest() { }

        public FreeLicenceRequest(string clientIdenfifier, string mac = null)
        {
            ClientIdenfifier = clientIdenfifier;
            Mac = mac;
        }

        public string ClientIdenfifier { get; set; }
        public string Mac { get; set; }

        /// <summary>
        /// Prints only ClientIdenfifier, so Mac is left out of the text.
        /// </summary>
        public override string ToString()
        {
            return "(" + ClientIdenfifier + ")";
        }
    }
}
