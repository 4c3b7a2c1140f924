/*
 * Asks for several items by Id in a single request.
 */
namespace RALRIRO.Licensing.Stdlib
{
    public sealed class MultiGetRequest
    {
        public MultiGetRequest() { }

        public MultiGetRequest(string[] ids)
        {
            Ids = ids;
        }

        public string[] Ids { get; set; }

        /// <summary>
        /// string.Join throws on a null Ids, so Ids must be set first; three Ids print as
        /// ([a,b,c]).
        /// </summary>
        public override string ToString()
        {
            var ids = string.Join(",", Ids);
            return "([" + ids + "])";
        }
    }
}
