namespace RALRIRO.Carbon.Shared
{
    /// <summary>
    /// Key/value string pairs, exchanged all through the code.
    /// </summary>
    public sealed class MetaData
    {
        public MetaData()
        {
        }

        public MetaData(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Null parts print as nothing, so a null key shows as "(,value)".
        /// </summary>
        public override string ToString() => $"({Key},{Value})";
    }
}
