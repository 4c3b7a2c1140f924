/*
 * Identifies the container to delete by StorageConnect and ContainerName.
 */
namespace RALRIRO.Licensing.Stdlib
{
	public sealed class DeleteContainerRequest
	{
		public string StorageConnect { get; set; }
		public string ContainerName { get; set; }
	}
}
