/*
 * Holds the "s" sortable pattern, which formats dates as yyyy-MM-ddTHH:mm:ss with no zone.
 */
namespace RALRIRO.Licensing.Stdlib
{
    public static class Metrics
    {
        public const string CosmosDateTimeFormat = "s";
    }
}
