/*
 * Bundles the solutions, projects and references from one scan with the time it took.
 */
using System;

namespace Talritix.Common.Basic.DepScan
{
    public sealed class ScanResult
    {
        public ScanResult(SolutionData[] solutions, ProjectData[] projects, ReferenceData[] references, TimeSpan elapsed)
        {
            Solutions = solutions;
            Projects = projects;
            References = references;
            Elapsed = elapsed;
        }

        /// <summary>
        /// References alone do not count; only a solution or a project makes this true.
        /// </summary>
        public bool HasResults => Solutions.Length > 0 || Projects.Length > 0;

        public SolutionData[] Solutions { get; }
        public ProjectData[] Projects { get; }
        public ReferenceData[] References { get; }
        public TimeSpan Elapsed { get; }
    }
}
