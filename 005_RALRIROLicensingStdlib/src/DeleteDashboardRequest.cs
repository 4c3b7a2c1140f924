/*
 * Identifies one dashboard to delete by StorageConnect, ContainerName and DashboardName.
 */
namespace RALRIRO.Licensing.Stdlib
{
	public sealed class DeleteDashboardRequest
	{
		public string StorageConnect { get; set; }
		public string ContainerName { get; set; }
		public string DashboardName { get; set; }
	}
}
