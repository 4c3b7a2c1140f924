namespace RALRIRO.Carbon.Shared
{
    /// <summary>
    /// Used in Diagnostic code only!  Records size and location of Analyst category caches.
    /// </summary>
    public sealed class CacheInfo
    {
        /// <summary>
        /// Machine name where the server serving the files lives
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        /// Directory on the machine where the folder lives (full path)
        /// </summary>
        public string DirectoryName { get; set; }

        /// <summary>
        /// Number of files we found
        /// </summary>
        public int? FileCount { get; set; }

        /// <summary>
        /// Total size of all files
        /// </summary>
        public long? FileTotalBytes { get; set; }

        /// <summary>
        /// When specified, names of cluster files to sum for the count and size
        /// </summary>
        public string[] Names { get; set; }
    }
}
