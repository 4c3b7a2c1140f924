using System.IO;

namespace RALRIRO.Carbon.Licensing.Shared.Entities
{
	/// <summary>
	/// What a job upload sends: folders and files, optionally only the new and changed ones.
	/// </summary>
	public sealed class UploadParameters
	{
		public string JobId { get; set; }

		public FileSystemInfo[] Sources { get; set; }

		public bool NewAndChangedOnly { get; set; }
	}
}
