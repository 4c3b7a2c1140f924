/*
 * Document kinds with explicit values, so member order does not set them; Undefined is -1.
 */
namespace RALRIRO.Licensing.Stdlib
{
    public enum CosmosDocumentType
    {
        Undefined = -1,
        Authority = 0,
        Distributor = 5,
        Agency = 4,
        Customer = 3,
        Job = 2,
        User = 1,
        Vartree = 1001,
        LookupSet = 5000,
    }
}
