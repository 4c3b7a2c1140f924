/*
 * Updates a container's AccessType, a nullable int, and its Metadata, an array of string arrays.
 */
namespace RALRIRO.Licensing.Stdlib
{
	public sealed class UpdateContainerMetadataRequest
	{
		public string StorageConnect { get; set; }
		public string ContainerName { get; set; }
		public int? AccessType { get; set; }
		public string[][] Metadata { get; set; }
	}
}
