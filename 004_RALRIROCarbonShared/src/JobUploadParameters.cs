/*
 * Immutable bundle of upload options, since every property is get-only and fixed by the
 * constructor.
 */
namespace RALRIRO.Carbon.Shared
{
    using System;
    using System.IO;

    public sealed class JobUploadParameters
    {
        /// <summary>
        /// Only the directory is required; other arguments default to null names, four concurrent,
        /// no progress sink and new-and-changed only, with maxConcurrent unchecked.
        /// </summary>
        public JobUploadParameters(DirectoryInfo sourceDirectory, string[] includeNames = null, int maxConcurrent = 4, IProgress<string> progress = null, bool newAndChangedOnly = true)
        {
            SourceDirectory = sourceDirectory;
            IncludeNames = includeNames;
            MaxConcurrent = maxConcurrent;
            Progress = progress;
            NewAndChangedOnly = newAndChangedOnly;

        }
        public DirectoryInfo SourceDirectory { get; }
        public string[] IncludeNames { get; }
        public int MaxConcurrent { get; }
        public IProgress<string> Progress { get; }
        public bool NewAndChangedOnly { get; }
    }
}
