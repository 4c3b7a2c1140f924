/*
 * Updates a user by an integer UserId, unlike the string UserId in the account and password
 * requests. ToString prints all five fields.
 */
namespace RALRIRO.Licensing.Stdlib
{
    public sealed class UpdateUserRequest
    {
        public int UserId { get; set; }
        public string Name { get; set; }
        public string Filter { get; set; }
        public int Activations { get; set; }
        public int Concurrent { get; set; }

		public override string ToString()
        {
            return $"({UserId},{Name},{Filter},{Activations},{Concurrent})";
        }
    }
}
