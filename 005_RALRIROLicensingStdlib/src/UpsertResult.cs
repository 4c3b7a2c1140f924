namespace RALRIRO.Licensing.Stdlib
{
	/// <summary>
	/// Reply to an upsert, with the record as it was stored.
	/// </summary>
	public sealed class UpsertResult<T>
	{
		public T Item { get; set; }
	}
}
