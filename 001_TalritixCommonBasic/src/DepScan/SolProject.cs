namespace Talritix.Common.Basic.DepScan
{
    /// <summary>
    /// A project reference line in a VS solution file.
    /// </summary>
    public sealed class SolProject
    {
        public SolProject(string name, string relPath, string fullName)
        {
            Name = name;
            RelPath = relPath;
            FullName = fullName;
        }
        public string Name { get; }
        public string RelPath { get; }
        public string FullName { get; }
        /// <summary>
        /// Null until the referenced project has been matched to a scanned ProjectData.
        /// </summary>
        public ProjectData? ProjectLink { get; set; }

        public override string ToString() => $"SolProject({ProjectLink})";
    }
}
