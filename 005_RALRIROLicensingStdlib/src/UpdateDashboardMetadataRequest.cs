/*
 * Updates one dashboard's Metadata, given as an array of string arrays, within a container.
 */
namespace RALRIRO.Licensing.Stdlib
{
	public sealed class UpdateDashboardMetadataRequest
	{
		public string StorageConnect { get; set; }
		public string ContainerName { get; set; }
		public string DashboardName { get; set; }
		public string[][] Metadata { get; set; }
	}
}
