/*
 * Pairs an Id with a client Mac for a return request; ToString prints both, as (Id,Mac).
 */
namespace RALRIRO.Licensing.Stdlib
{
    public sealed class ReturnIdRequest
    {
        public ReturnIdRequest() { }

        public ReturnIdRequest(string id, string mac)
        {
            Id = id;
            Mac = mac;
        }

        public string Id { get; set; }

        public string Mac { get; set; }

        public override string ToString()
        {
            return $"({Id},{Mac})";
        }
    }
}
