/*
 * Walks a folder tree, reads each .sln and .csproj file it finds, and returns a ScanResult holding
 * solutions, projects and the NuGet dependency tree resolved from the local package cache. Scan
 * sends solution files to SolutionFileToData and project files to CsprojFileToData, which picks
 * SDK-style or legacy parsing from the root element. Both parsers pass their top-level references
 * to FillReferencesRecursive, which reads .nuspec files from the cache and descends through their
 * dependencies. specMap and refMap are instance state that Scan clears first and all projects then
 * share, so overlapping Scan calls on one instance would interfere.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Text.RegularExpressions;

namespace Talritix.Common.Basic.DepScan
{
    /// <summary>
    /// Holds per-scan caches, so a scanner is meant to run one Scan at a time; CancelScan may be
    /// called from another thread to stop it.
    /// </summary>
    public sealed class DepScanner
    {
        /// <summary>
        /// Package lookups go to the .nuget/packages folder under the user profile, with one folder
        /// per lowercased package id holding one subfolder per version.
        /// </summary>
        static readonly DirectoryInfo CacheDir = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages"));
        /// <summary>
        /// Only solution entries whose project type GUID is in this array become SolProject
        /// records; every other entry in the .sln is ignored.
        /// </summary>
        static readonly Guid[] CsprojTypes = { Guid.Parse("9A19103F-16F7-4668-BE54-9A1E7A4F7556"), Guid.Parse("FAE04EC0-301F-11D3-BF4B-00C04F79EFBC") };

        readonly DirectoryInfo scanDir;
        CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// Caches the chosen dependency elements per reference key, case-insensitively, so each
        /// package's .nuspec is read at most once per scan.
        /// </summary>
        readonly Dictionary<string, XElement[]> specMap = new Dictionary<string, XElement[]>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Every reference seen in the scan, by key; the first instance stored for a key is the one
        /// returned to every later project or parent that asks for it.
        /// </summary>
        readonly Dictionary<string, ReferenceData> refMap = new Dictionary<string, ReferenceData>();

        public DepScanner(string foldername) => scanDir = new DirectoryInfo(foldername);
        public void CancelScan() => cts.Cancel();

        public ScanResult Scan(string[] excludes = null, IProgress<string> progress = null)
        {
            var swatch = new Stopwatch(); swatch.Start();

            // Clearing here keeps references from an earlier scan out of this result; it also
            // means objects from that scan no longer share identity with new ones.
            specMap.Clear();
            refMap.Clear();

            // Excludes are escaped, so each one is a literal, case-insensitive substring of the
            // full path rather than a pattern; for example "obj" skips every file whose path
            // contains "obj" anywhere.
            var regs = excludes?.Select(e => new Regex(Regex.Escape(e), RegexOptions.IgnoreCase)).ToArray() ?? Array.Empty<Regex>();

            IEnumerable<FileInfo> set = scanDir.EnumerateFiles("*", SearchOption.AllDirectories);

            // MaxDegreeOfParallelism is 1 because specMap and refMap are plain dictionaries
            // written during project parsing; raising it would let several threads mutate them at
            // once. The token makes CancelScan stop the loop with an OperationCanceledException;
            // a scan after a cancelled one gets a fresh token.
            if (cts.IsCancellationRequested) cts = new CancellationTokenSource();
            var popts = new ParallelOptions { CancellationToken = cts.Token, MaxDegreeOfParallelism = 1 };
            ConcurrentBag<SolutionData> solset = new ConcurrentBag<SolutionData>();
            ConcurrentBag<ProjectData> projset = new ConcurrentBag<ProjectData>();

            Parallel.ForEach(set, popts, f =>
            {
                // A file under an excluded path is skipped before its extension is checked, so
                // neither solutions nor projects there are read.
                if (regs.Any(r => r.IsMatch(f.FullName))) return;

                // Extensions are compared ignoring case, so ".SLN" and ".sln" are both parsed;
                // files with any other extension are passed over.
                if (string.Compare(f.Extension, ".sln", true) == 0)
                {
                    solset.Add(SolutionFileToData(f));
                    return;
                }

                if (string.Compare(f.Extension, ".csproj", true) == 0)
                {
                    progress?.Report(f.FullName);
                    projset.Add(CsprojFileToData(f));
                }
            });

            // supply links
            foreach (var soldata in solset) foreach (var sp in soldata.ProjectRefs)
                sp.ProjectLink = projset.FirstOrDefault(ps => string.Compare(ps.File.FullName, sp.FullName, StringComparison.OrdinalIgnoreCase) == 0);

            swatch.Stop();
            // Each solution's projects were linked above by full path ignoring case, so a project
            // that was excluded or not found keeps a null ProjectLink. Ordering by uppercase path
            // gives a stable, case-insensitive order, since the bags return items in no set order.
            return new ScanResult(
                solset.OrderBy(s => s.File.FullName.ToUpperInvariant()).ToArray(),
                projset.OrderBy(p => p.File.FullName.ToUpperInvariant()).ToArray(),
                refMap.Select(x => x.Value).OrderBy(r => r.PackageName.ToUpperInvariant()).ThenBy(r => r.Version).ToArray(),
                swatch.Elapsed);
        }

        /// <summary>
        /// Reads the solution line by line and matches every pattern against every line; when a
        /// header appears more than once, the last match wins.
        /// </summary>
        static SolutionData SolutionFileToData(FileInfo file)
        {
            string format = null;
            string vsver = null;
            string minvsver = null;
            string vsformatver = null;
            List<SolProject> projects = new List<SolProject>();

            using (var rdr = new StreamReader(file.FullName))
            {
                var line = rdr.ReadLine();
                while (line != null)
                {
                    var m = Regex.Match(line, @"Format Version (.+)");
                    if (m.Success) format = m.Groups[1].Value;

                    // The anchor stops the MinimumVisualStudioVersion line, which contains
                    // "VisualStudioVersion = " as well, from overwriting vsver.
                    m = Regex.Match(line, @"^VisualStudioVersion = (.+)");
                    if (m.Success) vsver = m.Groups[1].Value;

                    m = Regex.Match(line, @"MinimumVisualStudioVersion = (.+)");
                    if (m.Success) minvsver = m.Groups[1].Value;

                    m = Regex.Match(line, @"Visual Studio Version (.+)");
                    if (m.Success) vsformatver = m.Groups[1].Value;

                    // Matches project lines of the form ("{type-guid}") = "Name", "relative\path";
                    // the lazy groups stop at the first closing quote of each field.
                    m = Regex.Match(line, @"\(""{(.+)}""\) = ""(.+?)"", ""(.+?)""");
                    if (m.Success)
                    {
                        // Guid.Parse throws if the braces hold something that is not a GUID, and
                        // the exception leaves Scan through Parallel.ForEach.
                        var tguid = Guid.Parse(m.Groups[1].Value);
                        var pname = m.Groups[2].Value;
                        // Solution files use backslashes, so they are switched to the platform
                        // separator before the path is combined with the solution's folder.
                        var ppath = m.Groups[3].Value.Replace('\\', Path.DirectorySeparatorChar);
                        if (CsprojTypes.Contains(tguid))
                        {
                            var prjinfo = new FileInfo(Path.Combine(file.DirectoryName, ppath));
                            var proj = new SolProject(pname, ppath, prjinfo.FullName);
                            projects.Add(proj);
                        }
                    }

                    line = rdr.ReadLine();
                }
            }

            return new SolutionData(file, format, vsver, minvsver, vsformatver, projects.ToArray());
        }

        ProjectData CsprojFileToData(FileInfo file)
        {
            var doc = XDocument.Load(file.FullName);
            // A root Sdk attribute marks an SDK-style project; without it the file is read as an
            // older MSBuild project with a default namespace.
            var sdk = (string)doc.Root.Attribute("Sdk");
            if (sdk == null)
                return ParseFrameworkProj(file, doc);
            return ParseSdkProj(file, sdk, doc);
        }

        ProjectData ParseSdkProj(FileInfo file, string sdk, XDocument doc)
        {
            var elem = doc.Root;
            // SDK-style projects normally carry no namespace, so names are matched as written;
            // Condition attributes are ignored, and a property set in several groups keeps its
            // first value.
            var propmap = elem.Elements("PropertyGroup").SelectMany(e => e.Elements()).ToLookup(p => p.Name, p => p.Value);

            // Returns null when the property is absent, which every caller below treats as not
            // set.
            string Prop(string name) => propmap.FirstOrDefault(x => x.Key == name)?.First();

            var sver = Prop("Version");
            var infover = Prop("InformationalVersion");
            var company = Prop("Company");
            var outputtype = Prop("OutputType");
            var desc = Prop("Description");
            var authors = Prop("Authors");
            var product = Prop("Product");
            var title = Prop("Title");
            var copyright = Prop("Copyright");
            var packrelnotes = Prop("PackageReleaseNotes");
            // Any value other than a case-insensitive "true" or "false", including a missing one,
            // counts as not signed.
            var signass = bool.TryParse(Prop("SignAssembly"), out var sign) ? sign : false;
            var keyfile = Prop("AssemblyOriginatorKeyFile");

            byte[] modulus = null;

            // The key file path is relative to the project folder; a missing file leaves modulus
            // null rather than failing the scan.
            if (signass && keyfile != null)
            {
                var info = new FileInfo(Path.Combine(file.DirectoryName, keyfile));
                if (info.Exists)
                {
                    // Only the public parameters are exported, and just the first eight bytes of
                    // the modulus are kept as a short fingerprint of the key.
                    using var csp = new RSACryptoServiceProvider();
                    csp.ImportCspBlob(File.ReadAllBytes(info.FullName));
                    var rsaparms = csp.ExportParameters(false);
                    modulus = new byte[8];
                    Buffer.BlockCopy(rsaparms.Modulus, 0, modulus, 0, modulus.Length);
                }
            }

            string[] tfms = null;
            // TargetFramework wins over TargetFrameworks; for example "net6.0;net48" in
            // TargetFrameworks becomes two entries, and when neither is set tfms stays null.
            var singleval = Prop("TargetFramework");
            if (singleval != null) tfms = new[] { singleval };
            else
            {
                var multival = Prop("TargetFrameworks");
                if (multival != null) tfms = multival.Split(';');
            }

            var projdata = new ProjectData(file, sdk, sver == null ? null : SafeVer(sver), infover, outputtype, company, desc, authors, product, title, copyright, packrelnotes, tfms, modulus);

            // A version may be an attribute or a child element; entries without Include are
            // dropped, and a missing version gives a null Version through SafeVer.
            var packrefs = elem.Elements("ItemGroup").SelectMany(e => e.Elements("PackageReference")).Select(e =>
            {
                var p_include = (string)e.Attribute("Include");
                var v_include = (string)e.Attribute("Version");
                if (v_include == null) v_include = e.Element("Version")?.Value;
                return new { Include = p_include, Version = v_include };
            }).Where(x => x.Include != null).Select(x => new ReferenceData(x.Include, SafeVer(x.Version), true, 0)).ToArray();

            // Top-level references are created at depth 0 and this call passes 1, so direct
            // dependencies get depth 1, theirs 2, and so on.
            projdata.Refs = packrefs.Select(r => FillReferencesRecursive(projdata, r, 1)).ToArray();

            return projdata;
        }

        ProjectData ParseFrameworkProj(FileInfo file, XDocument doc)
        {
            // Older projects put every element in the MSBuild namespace, so names are qualified
            // with it here, while properties are keyed by local name.
            var xns = doc.Root.GetDefaultNamespace();
            var props = doc.Root.Elements(xns + "PropertyGroup").SelectMany(e => e.Elements()).ToLookup(e => e.Name.LocalName, e => e.Value);

            string Prop(string name) => props.FirstOrDefault(x => x.Key == name)?.First();

            var tgtver = Prop("TargetFrameworkVersion");

            var tfms = tgtver == null ? null : new[] { tgtver };
            var projdata = new ProjectData(file, null, null, null, null, null, null, null, null, null, null, null, tfms);

            var packrefs = doc.Root.Elements(xns + "ItemGroup").SelectMany(e => e.Elements(xns + "Reference")).Select(x => Regex.Match(((string)x.Attribute("Include")) ?? string.Empty, @"^(.+?), Version=(.+?),")).Where(m => m.Success)
                .Select(m => new ReferenceData(m.Groups[1].Value, SafeVer(m.Groups[2].Value), true, 0)).ToArray();

            projdata.Refs = packrefs.Select(r => FillReferencesRecursive(projdata, r, 1)).ToArray();

            return projdata;
        }

        ReferenceData FillReferencesRecursive(ProjectData projdata, ReferenceData packref, int depth)
        {
            // Returning the stored instance stops the recursion on dependency cycles and repeated
            // packages; its depth and children stay as first recorded.
            if (refMap.TryGetValue(packref.Key, out var exisref)) return exisref;
            // The reference is registered before any cache checks, so a package that fails below
            // is not retried later in the same scan and keeps its Message.
            refMap.Add(packref.Key, packref);

            // look up specs for this package
            if (!specMap.TryGetValue(packref.Key, out var elems))
            {
                var ndir = new DirectoryInfo(Path.Combine(CacheDir.FullName, packref.PackageName.ToLowerInvariant()));
                if (ndir.Exists == false)
                {
                    packref.Message = "Cache not found: " + ndir.FullName;
                    return packref;
                }
                // Version folders whose names SafeVer cannot read are skipped; the rest are sorted
                // in ascending order.
                var dirvers = ndir.GetDirectories().Select(d => new { DirName = d.Name, Version = SafeVer(d.Name) }).Where(t => t.Version != null).OrderBy(v => v.Version).ToArray();
                var dvsstr = string.Join(" | ", dirvers.Select(t => $"{t.DirName},{t.Version}"));
                // Picks the highest cached version not above the requested one, else the lowest;
                // with 1.0.0, 2.0.0 and 3.0.0 cached, 2.5 picks 2.0.0 and 0.5 picks 1.0.0. A null
                // request compares above nothing, so it also gets the lowest.
                var dv = dirvers.TakeWhile(v => v.Version <= packref.Version).LastOrDefault() ?? dirvers.FirstOrDefault();
                // Only reached when no folder name parsed as a version; the message lists every
                // folder name with its parsed version.
                if (dv is null)
                {
                    packref.Message = $"{packref.Version} no match in {dvsstr}";
                    return packref;
                }
                var nfile = new FileInfo(Path.Combine(ndir.FullName, dv.DirName, packref.PackageName.ToLowerInvariant() + ".nuspec"));
                if (nfile.Exists == false)
                {
                    packref.Message = "File not found: " + nfile.FullName;
                    return packref;
                }
                var ndoc = XDocument.Load(nfile.FullName);
                var xns = ndoc.Root.GetDefaultNamespace();
                // Only dependency groups with a targetFramework attribute count; groups are sorted
                // by uppercase name so that the fallbacks below are stable.
                var gtups = ndoc.Root.Descendants(xns + "group").Select(e => new { Target = (string)e.Attribute("targetFramework"), Elem = e }).Where(t => t.Target != null).OrderBy(t => t.Target.ToUpperInvariant()).ToArray();
                // The patterns are tried in order and are not anchored, so "net6\.0" also matches
                // a group such as "net6.0-windows"; if none matches, the first group by name is
                // used.
                var bestgp = new[] { @"\.NETStandard2\.0", @"\.NETStandard2\.1", @"net6\.0", @"net7\.0", @"net4\." }.Select(p => gtups.FirstOrDefault(gt => Regex.IsMatch(gt.Target, p, RegexOptions.IgnoreCase))).FirstOrDefault(x => x != null)
                    ?? gtups.FirstOrDefault();
                // A nuspec without a matching group yields an empty array, which is cached as well
                // so the file is not read again.
                elems = bestgp?.Elem?.Elements(xns + "dependency").ToArray();
                if (elems == null) elems = Array.Empty<XElement>();

                specMap.Add(packref.Key, elems);
            }

            // Dependency versions are usually ranges; SafeVer keeps their lower bound, and each
            // child gets the depth passed in.
            var derefs = elems.Select(e =>
            {
                var id = (string)e.Attribute("id");
                var ver = (string)e.Attribute("version");
                return new { Id = id, RawVer = ver };
            }).Select(x => new ReferenceData(x.Id, SafeVer(x.RawVer), false, depth)).ToArray();

            // Children are resolved depth-first, each through the same shared maps as the
            // top-level references.
            packref.Children = derefs.Select(r => FillReferencesRecursive(projdata, r, depth + 1)).ToArray();

            return packref;
        }

        /// <summary>
        /// Turns NuGet versions, version ranges and folder names into a four-part Version, or null
        /// when no number leads the text.
        /// </summary>
        static Version SafeVer(string value)
        {
            if (value == null) return null;

            // The pattern skips any leading characters that are neither digits nor commas, such as
            // "[" or "v", then captures the digits and dots.
            var matches = Regex.Matches(value, @"^[^,0-9]*([0-9.]+)");

            if (matches.Count == 0) return null;

            // Only the first run of digits and dots before any comma is kept, so "[1.2.3, )" yields
            // 1.2.3, "1.0.0-beta.2" yields 1.0.0 and "(, 2.0)", having no lower bound, yields null.
            // Trimming dots keeps "1.2." from producing an empty part.
            value = matches.Cast<Match>().First().Groups[1].Value.Trim('.');

            // int.Parse throws on a part that is too large for an int.
            var asints = value.Split('.').Select(p => int.Parse(p)).ToArray();
            return new Version(asints.ElementAtOrDefault(0), asints.ElementAtOrDefault(1), asints.ElementAtOrDefault(2), asints.ElementAtOrDefault(3));
        }
    }

    /// <summary>
    /// Properties carry display name, category and browsable attributes so a property grid shows
    /// the file and data groups and hides the raw arrays and references.
    /// </summary>
    [DisplayName("Visual Studio Project Properties")]
    public sealed class ProjectData
    {
        /// <summary>
        /// Derived from a fresh GUID's hash, so it differs between runs and is not guaranteed to be
        /// unique; it labels the instance in ToString.
        /// </summary>
        [Browsable(false)]
        public int Pid { get; } = Guid.NewGuid().GetHashCode();

        public ProjectData(FileInfo file, string sdk = null, Version version = null, string infoVer = null, string outputType = null, string company = null, string description = null, string authors = null, string product = null, string title = null, string copyright = null, string packReleaseNotes = null, string[] tfms = null, byte[] modulus = null)
           => (File, Sdk, Version, InfoVer, OutputType, Company, Description, Authors, Product, Title, Copyright, PackReleaseNotes, Tfms, Modulus) = (file, sdk, version, infoVer, outputType, company, description, authors, product, title, copyright, packReleaseNotes, tfms, modulus);

        public ProjectData(FileInfo file)
           : this(file, null, null, null, null, null, null, null, null, null, null, null, null, null) { }

        [Browsable(false)]
        public ReferenceData[] Refs { get; set; }
        [Browsable(false)]
        public bool HasRefs { get => Refs?.Length > 0; }
        [DisplayName("TFM(s)"), Category("Data")]
        public string ShowTfms { get => Tfms is null ? null : string.Join(";", Tfms); }

        [Browsable(false)]
        public FileInfo File { get; }
        [DisplayName("SDK"), Category("Data")]
        public string Sdk { get; }
        [Category("Data")]
        public Version Version { get; }
        [DisplayName("Build Note"), Category("Data")]
        public string InfoVer { get; }
        [DisplayName("Output Type"), Category("Data")]
        public string OutputType { get; }
        [Category("Data")]
        public string Company { get; }
        [Category("Data")]
        public string Description { get; }
        [Category("Data")]
        public string Authors { get; }
        [Category("Data")]
        public string Product { get; }
        [Category("Data")]
        public string Title { get; }
        [Category("Data")]
        public string Copyright { get; }
        [DisplayName("Package Release Notes"), Category("Data")]
        public string PackReleaseNotes { get; }
        [Browsable(false)]
        public string[] Tfms { get; }
        [Browsable(false)]
        public byte[] Modulus { get; }

        [DisplayName("File Name"), Category("File")]
        public string FullName { get => File?.FullName; }
        [DisplayName("Created UTC"), Category("File")]
        public DateTime? CreatedUTC { get => File?.CreationTimeUtc; }
        [DisplayName("Modified UTC"), Category("File")]
        public DateTime? ModifiedUTC { get => File?.LastWriteTimeUtc; }
        [DisplayName("File Bytes"), Category("File")]
        public long? Length { get => File?.Length; }

        /// <summary>
        /// Prints Pid as eight hex digits, followed by the file path and the number of top-level
        /// references.
        /// </summary>
        public override string ToString() => $"ProjectData({Pid:X8},{File.FullName},{Refs?.Length})";
    }
}
