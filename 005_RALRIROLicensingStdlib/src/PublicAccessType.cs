/*
 * Public access levels with explicit values: None 0, BlobContainer 1, Blob 2.
 */
namespace RALRIRO.Licensing.Stdlib
{
	public enum PublicAccessType
	{
		None = 0,
		BlobContainer = 1,
		Blob = 2
	}
}
