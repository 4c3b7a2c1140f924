/*
 * Builds throwaway folders holding a solution, an SDK-style project, an old-style project and a
 * fake package cache, then checks what DepScanner reports. That covers solution header values,
 * project properties, package references, dependency trees read from cached nuspec files, nodes
 * shared between projects, version ranges, cancellation and empty folders. It also checks that
 * VDProjectParser turns brace-nested "key" = "value" text into XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Talritix.Common.Basic.DepScan;
using Xunit;

namespace Talritix.Common.Basic.Tests
{
    public class DepScannerTests
    {
        // DepScanner reads the NuGet cache from the user profile once, so every test here shares
        // one profile folder, set before the scanner is first used.
        static readonly string Home = Directory.CreateTempSubdirectory("depscan-home").FullName;

        /// <summary>
        /// The cache holds two Alpha.Lib versions, a Gamma 3.0.0 that depends on Delta, and a Delta
        /// folder with no nuspec, so that a missing file can be reported.
        /// </summary>
        static DepScannerTests()
        {
            Environment.SetEnvironmentVariable("HOME", Home);
            Nuspec("Alpha.Lib", "1.0.0", "<group targetFramework=\"net6.0\"><dependency id=\"Beta.Lib\" version=\"[2.0.0, )\" /></group><group targetFramework=\".NETStandard2.0\"><dependency id=\"Gamma\" version=\"3.0.0\" /></group>");
            Nuspec("Alpha.Lib", "1.5.0", "");
            Nuspec("Gamma", "3.0.0", "<group targetFramework=\".NETStandard2.0\"><dependency id=\"Delta\" version=\"1.0.0-beta.2\" /></group>");
            Directory.CreateDirectory(Path.Combine(Home, ".nuget", "packages", "delta", "1.0.0"));
        }

        /// <summary>
        /// The folder and file names are lower-cased, while the id keeps its case inside the XML.
        /// </summary>
        static void Nuspec(string id, string version, string groups)
        {
            var dir = Directory.CreateDirectory(Path.Combine(Home, ".nuget", "packages", id.ToLowerInvariant(), version));
            File.WriteAllText(Path.Combine(dir.FullName, id.ToLowerInvariant() + ".nuspec"),
                $"<package xmlns=\"http://schemas.microsoft.com/packaging/2013/05/nuspec.xsd\"><metadata><id>{id}</id><dependencies>{groups}</dependencies></metadata></package>");
        }

        static string MakeTree()
        {
            // The "skipme" folder holds a file that is not XML, and the main test excludes it as
            // "SKIPME", which shows the exclusion ignores case.
            var root = Directory.CreateTempSubdirectory("depscan").FullName;
            Directory.CreateDirectory(Path.Combine(root, "Sdk"));
            Directory.CreateDirectory(Path.Combine(root, "Old"));
            Directory.CreateDirectory(Path.Combine(root, "skipme"));
            // Two project entries and one folder entry; only the two projects appear as project
            // references below.
            File.WriteAllText(Path.Combine(root, "All.sln"), string.Join("\n",
                "Microsoft Visual Studio Solution File, Format Version 12.00",
                "# Visual Studio Version 17",
                "VisualStudioVersion = 17.5.33424.131",
                "MinimumVisualStudioVersion = 10.0.40219.1",
                "Project(\"{9A19103F-16F7-4668-BE54-9A1E7A4F7556}\") = \"SdkProj\", \"Sdk\\SdkProj.csproj\", \"{11111111-1111-1111-1111-111111111111}\"",
                "EndProject",
                "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"OldProj\", \"Old\\OldProj.csproj\", \"{22222222-2222-2222-2222-222222222222}\"",
                "EndProject",
                "Project(\"{2150E333-8FDC-42A3-9474-1A3956D46DE8}\") = \"Folder\", \"Folder\", \"{33333333-3333-3333-3333-333333333333}\"",
                "EndProject"));
            // Company is set twice and the first value, "Acme", is the one kept. One package
            // version is an attribute and the other a child element, and Missing.Pkg has no cache
            // folder.
            File.WriteAllText(Path.Combine(root, "Sdk", "SdkProj.csproj"),
                "<Project Sdk=\"Microsoft.NET.Sdk\"><PropertyGroup><TargetFrameworks>net8.0;net48</TargetFrameworks><Version>2.1.0-rc.4</Version><Company>Acme</Company><OutputType>Exe</OutputType></PropertyGroup>" +
                "<PropertyGroup><Company>Later</Company></PropertyGroup>" +
                "<ItemGroup><PackageReference Include=\"Alpha.Lib\" Version=\"1.2.0\" /><PackageReference Include=\"Missing.Pkg\"><Version>4.0.0</Version></PackageReference></ItemGroup></Project>");
            // The assembly reference's version yields Gamma 3.0.0, while System.Xml yields no
            // package reference.
            File.WriteAllText(Path.Combine(root, "Old", "OldProj.csproj"),
                "<Project ToolsVersion=\"15.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><PropertyGroup><TargetFrameworkVersion>v4.7.2</TargetFrameworkVersion></PropertyGroup>" +
                "<ItemGroup><Reference Include=\"Gamma, Version=3.0.0.0, Culture=neutral\" /><Reference Include=\"System.Xml\" /></ItemGroup></Project>");
            File.WriteAllText(Path.Combine(root, "skipme", "Skipped.csproj"), "not xml");
            return root;
        }

        [Fact]
        public void Scan_ReadsSolutionsProjectsAndCachedDependencyTrees()
        {
            var root = MakeTree();
            var progress = new List<string>();
            // SyncProgress makes each report arrive during Scan, so the count of two can be
            // checked as soon as Scan returns.
            var result = new DepScanner(root).Scan(new[] { "SKIPME" }, new SyncProgress(progress.Add));

            Assert.True(result.HasResults);
            Assert.Equal(2, progress.Count);
            var sln = Assert.Single(result.Solutions);
            Assert.Equal("12.00", sln.Format);
            Assert.Equal("17.5.33424.131", sln.Version);
            Assert.Equal("10.0.40219.1", sln.MinVersion);
            Assert.Equal("17", sln.VsVersion);
            Assert.Equal(new[] { "SdkProj", "OldProj" }, sln.ProjectRefs.Select(p => p.Name));
            // Each reference's ProjectLink is the very project object that the scan produced for
            // the same full path.
            Assert.All(sln.ProjectRefs, p => Assert.Same(result.Projects.Single(x => x.FullName == p.FullName), p.ProjectLink));
            Assert.Equal(1, sln.SdkCount);

            var old = result.Projects.Single(p => p.Sdk == null);
            Assert.Equal(new[] { "v4.7.2" }, old.Tfms);
            var sdk = result.Projects.Single(p => p.Sdk != null);
            Assert.Equal(new[] { "net8.0", "net48" }, sdk.Tfms);
            // The prerelease tag is dropped and missing parts become 0, so "2.1.0-rc.4" reads as
            // 2.1.0.0.
            Assert.Equal(new Version(2, 1, 0, 0), sdk.Version);
            Assert.Equal("Acme", sdk.Company);
            Assert.Equal("Exe", sdk.OutputType);

            // Alpha 1.2.0 resolves to cached 1.0.0, whose .NETStandard2.0 group is preferred.
            var alpha = sdk.Refs.Single(r => r.PackageName == "Alpha.Lib");
            // Depth is 0 for a project's own reference and grows by one per level, as Gamma at 1
            // and Delta at 2 show.
            Assert.Equal(0, alpha.Depth);
            Assert.Null(alpha.Message);
            var gamma = Assert.Single(alpha.Children);
            Assert.Equal(("Gamma", new Version(3, 0, 0, 0), 1), (gamma.PackageName, gamma.Version, gamma.Depth));
            var delta = Assert.Single(gamma.Children);
            Assert.Equal(("Delta", new Version(1, 0, 0, 0), 2), (delta.PackageName, delta.Version, delta.Depth));
            // Delta "1.0.0-beta.2" lands on the 1.0.0 folder, which has no nuspec, hence "File not
            // found"; a package with no folder gets "Cache not found".
            Assert.StartsWith("File not found: ", delta.Message);
            Assert.StartsWith("Cache not found: ", sdk.Refs.Single(r => r.PackageName == "Missing.Pkg").Message);

            // The old project's Gamma 3.0.0 is the same package key, so it is shared.
            Assert.Same(gamma, old.Refs.Single());
            // Every distinct package is listed once, sorted by name.
            Assert.Equal(new[] { "Alpha.Lib", "Delta", "Gamma", "Missing.Pkg" }, result.References.Select(r => r.PackageName));
        }

        [Fact]
        public void Scan_VersionRangesKeepTheirFirstNumber()
        {
            var root = Directory.CreateTempSubdirectory("depscan").FullName;
            File.WriteAllText(Path.Combine(root, "R.csproj"),
                "<Project Sdk=\"Microsoft.NET.Sdk\"><ItemGroup><PackageReference Include=\"A\" Version=\"[1.0, 2.0)\" /><PackageReference Include=\"B\" Version=\"[1.2.3, )\" /><PackageReference Include=\"C\" /><PackageReference Include=\"D\" Version=\"(, 2.0)\" /></ItemGroup></Project>");
            var refs = new DepScanner(root).Scan().Projects.Single().Refs;
            Assert.Equal(new[] { new Version(1, 0, 0, 0), new Version(1, 2, 3, 0), null, null }, refs.Select(r => r.Version));
        }

        [Fact]
        public void Scan_EmptyFolderHasNoResultsAndCancelStopsAScan()
        {
            var root = Directory.CreateTempSubdirectory("depscan").FullName;
            var scanner = new DepScanner(root);
            Assert.False(scanner.Scan().HasResults);
            File.WriteAllText(Path.Combine(root, "X.csproj"), "<Project Sdk=\"Microsoft.NET.Sdk\" />");
            // The progress callback cancels mid-scan, and the next Scan still succeeds, so a
            // cancel does not carry over.
            Assert.Throws<OperationCanceledException>(() => scanner.Scan(null, new SyncProgress(_ => scanner.CancelScan())));
            Assert.Single(scanner.Scan().Projects);
        }

        [Fact]
        public void LoadAsXml_ReadsKeysAndNestedSections()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory("vdproj").FullName, "Setup.vdproj");
            // A quoted name followed by a brace opens a nested section, and a quoted key = value
            // line becomes a child element with text.
            File.WriteAllText(file, string.Join("\n",
                "\"DeployProject\"",
                "{",
                "\"VSVersion\" = \"3:800\"",
                "\"Hierarchy\"",
                "{",
                "\"Entry\"",
                "{",
                "\"MsmKey\" = \"8:_1234\"",
                "}",
                "}",
                "\"8:_ABC.DEF\"",
                "{",
                "\"Name\" = \"8:Setup\"",
                "}",
                "}"));
            var root = VDProjectParser.LoadAsXml(file);

            // The root element records the file path in its Name attribute.
            Assert.Equal(file, (string)root.Attribute("Name"));
            var deploy = root.Element("DeployProject");
            Assert.Equal("3:800", (string)deploy.Element("VSVersion"));
            Assert.Equal("8:_1234", (string)deploy.Element("Hierarchy").Element("Entry").Element("MsmKey"));
            // A section name that is not a valid XML name, here "8:_ABC.DEF", becomes a "node"
            // element with the name kept in its data attribute.
            var odd = deploy.Element("node");
            Assert.Equal("8:_ABC.DEF", (string)odd.Attribute("data"));
            Assert.Equal("8:Setup", (string)odd.Element("Name"));
        }

        /// <summary>
        /// Progress&lt;T&gt; posts its callbacks asynchronously. This class calls straight through
        /// instead, so counting reports and cancelling both happen inside Scan.
        /// </summary>
        sealed class SyncProgress : IProgress<string>
        {
            readonly Action<string> report;
            public SyncProgress(Action<string> report) => this.report = report;
            public void Report(string value) => report(value);
        }
    }
}
