/*
 * Returns storage names; ToString prints ([a,b]) for two names and ([]) when Names is null.
 */
namespace RALRIRO.Licensing.Stdlib
{
	public sealed class ListStorageResponse : ResponseBase
	{
		public string[] Names { get; set; }

		public override string ToString()
		{
			var names = string.Join(",", Names ?? new string[0]);
			return "([" + names + "])";
		}
	}
}
