/*
 * Carries the fields that ID3Frame.Picture decodes from an APIC frame.
 */
namespace Talritix.Common.Basic.ID3 {
	public sealed class ID3Picture {
		public string MimeType { get; set; }
		public ID3PictureType Type { get; set; }
		public string Description { get; set; }
		public byte[] PictureData { get; set; }
	}
}
