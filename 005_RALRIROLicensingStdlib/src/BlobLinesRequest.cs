/*
 * Names one blob by storage account, container and blob name; ToString prints the three in that
 * order.
 */
namespace RALRIRO.Licensing.Stdlib
{
    public sealed class BlobLinesRequest
    {
		public string StorageAccountName { get; set; }

		public string ContainerName { get; set; }

		public string BlobName { get; set; }

		public override string ToString()
        {
            return $"({StorageAccountName},{ContainerName},{BlobName})";
        }
    }
}
