/*
 * Holds one blob's name, length, optional created and modified times and content type. The
 * constructor sets all of them, and they stay settable afterwards.
 */
using System;

namespace RALRIRO.Carbon.Licensing.Shared.Entities
{
	/// <summary>
	/// A blob in a job's container.
	/// </summary>
	public sealed class BlobData
	{
		public BlobData(string name, long length, DateTime? created, DateTime? modified, string contentType)
		{
			Name = name;
			Length = length;
			Created = created;
			Modified = modified;
			ContentType = contentType;
		}

		public string Name { get; set; }

		public long Length { get; set; }

		public DateTime? Created { get; set; }

		public DateTime? Modified { get; set; }

		public string ContentType { get; set; }
	}
}
