namespace RALRIRO.Carbon.Shared
{
    /// <summary>
    /// Consolidates all counts and byte counts from upload sequences.
    /// </summary>
    public sealed class JobUploadResults
    {
        /// <summary>
        /// Number of file uploads succeeded.
        /// </summary>
        public int UploadSuccessCount { get; set; }

        /// <summary>
        /// Number of bytes uploaded totally.
        /// </summary>
        public long UploadSuccessBytes { get; set; }

        /// <summary>
        /// Number of file uploads skipped because they already exist.
        /// </summary>
        public int UploadSkipCount { get; set; }

        /// <summary>
        /// Number of bytes skipped over: the total size of existing files we declined to upload.
        /// </summary>
        public long UploadSkipBytes { get; set; }

        /// <summary>
        /// Number of uploads failed.
        /// </summary>
        public int UploadFailCount { get; set; }

        /// <summary>
        /// Number of bytes failed to upload owing to an exception being thrown.
        /// </summary>
        public long UploadFailBytes { get; set; }

        /// <summary>
        /// Total time in seconds taken for the upload.
        /// </summary>
        public double TotalSeconds { get; set; }

        /// <summary>
        /// Actual concurrency used, returned for closure on reporting the job.
        /// </summary>
        public int UsedConcurrency { get; set; }

        /// <summary>
        /// The field order is fixed for log parsing by eye: success, skip and fail each as count
        /// then bytes, then seconds to two decimals and concurrency.
        /// </summary>
        public override string ToString() => $"({UploadSuccessCount},{UploadSuccessBytes},{UploadSkipCount},{UploadSkipBytes},{UploadFailCount},{UploadFailBytes},{TotalSeconds:F2},{UsedConcurrency})";
    }
}
