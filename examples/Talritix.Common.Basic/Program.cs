using System;
using System.Linq;
using Talritix.Common.Basic;
using Talritix.Common.Basic.DepScan;

namespace Talritix.Common.Basic.Example
{
    /// <summary>
    /// Usage: scan &lt;folder&gt; [/exclude text ...] | vdproj &lt;file&gt;
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            var parse = SimpleParse.Parse(args);
            // Exactly two positionals are required: the command word and the path. Help returns 0;
            // any other malformed call returns 1.
            if (parse.IsEmpty || parse.IsHelp || parse.PositionalCount != 2)
            {
                Console.WriteLine("Usage: scan <folder> [/exclude text ...] | vdproj <file>");
                return parse.IsHelp ? 0 : 1;
            }
            // Any first word other than vdproj runs a scan, so "foo C:\src" scans C:\src just as
            // "scan C:\src" does.
            if (parse.GetPositional(0) == "vdproj")
            {
                Console.WriteLine(VDProjectParser.LoadAsXml(parse.GetPositional(1)));
                return 0;
            }
            // The /exclude switch values are handed to Scan as they were parsed.
            var result = new DepScanner(parse.GetPositional(1)).Scan(parse.GetSwitchValues("exclude"));
            // Linked counts the project references whose ProjectLink is not null. For example, a
            // solution listing three projects, two of them with a link, shows Linked 2.
            Print("Solutions", result.Solutions.Select(s => new { s.FullName, s.Format, s.VsVersion, Projects = string.Join(", ", s.ProjectRefs.Select(p => p.Name)), Linked = s.ProjectRefs.Count(p => p.ProjectLink != null) }));
            Print("Projects", result.Projects.Select(p => new { p.FullName, p.Sdk, p.ShowTfms, p.OutputType, References = string.Join(", ", p.Refs.Select(r => r.PackageName)) }));
            // Children may be null; the ?? turns that into an empty list, so Dependencies prints
            // as empty text instead of throwing.
            Print("References", result.References.Select(r => new { r.PackageName, r.Version, r.Depth, Dependencies = string.Join(", ", r.Children?.Select(c => $"{c.PackageName} {c.Version}") ?? Array.Empty<string>()), r.Message }));
            Console.WriteLine($"Elapsed {result.Elapsed}");
            return 0;
        }

        static void Print(string title, System.Collections.Generic.IEnumerable<object> rows)
        {
            Console.WriteLine(title);
            // The rows are materialised with ToArray and passed to Tablize with 60, and each
            // string it yields is printed as its own line.
            foreach (var line in rows.ToArray().Tablize(60)) Console.WriteLine(line);
        }
    }
}
