/*
 * Asks for the listing of one container, given StorageConnect and ContainerName.
 */
namespace RALRIRO.Licensing.Stdlib
{
    public sealed class ContainerListRequest
    {
        public string StorageConnect { get; set; }
		public string ContainerName { get; set; }
	}
}
