/*
 * Agency summary referenced by AuthenticateCustomer.ParentAgency; a null Sequence prints as empty
 * text in ToString.
 */
namespace RALRIRO.Licensing.Stdlib
{
    public sealed class AuthenticateAgency
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int? Sequence { get; set; }

        public override string ToString()
        {
            return $"AuthenticateAgency({Id},{Name},{Sequence})";
        }
    }
}
