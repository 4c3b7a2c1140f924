namespace RALRIRO.Licensing.Stdlib
{
    /// <summary>
    /// Values are implied by order: Server 0, Cloud 1, Desktop 2, UPLOAD 3.
    /// </summary>
    public enum DataLocationType
	{
		Server,
		Cloud,
		Desktop,
		UPLOAD
	}
}
