/*
 * Tests job uploads to blob storage through CalsaTroLicensingProvider, backed by StorageFixture's
 * emulator and service, with the service's /mime-types.xml as the content-type list.
 * StartJobUpload returns a run id while the upload carries on. The tests follow the run through
 * progress lines of the form KIND|fields, waiting for the END line, and through Trace output that
 * counts file uploads in flight. They also cover cancelling a run, listing a job's blobs, and
 * RunComparison's matching of storage containers to jobs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Azure.Storage.Blobs;
using RALRIRO.Carbon.Licensing.Shared;
using RALRIRO.Carbon.Licensing.Shared.Entities;
using RALRIRO.Licensing.Tests;
using Xunit;

namespace RALRIRO.Carbon.Licensing.CalsaTro.Tests
{
    public class UploadTests : IClassFixture<StorageFixture>, IDisposable
    {
        readonly StorageFixture storage;
        readonly CalsaTroLicensingProvider concrete;
        readonly ILicensingProvider provider;

        public UploadTests(StorageFixture storage)
        {
            this.storage = storage;
            // The fourth argument points the provider at the service's mime-type list.
            concrete = new CalsaTroLicensingProvider(storage.BaseAddress, "key", 10, storage.BaseAddress + "mime-types.xml");
            provider = concrete;
        }

        public void Dispose() => concrete.Dispose();

        /// <summary>
        /// Collects progress lines as they are reported, and lets a test wait for END.
        /// </summary>
        sealed class Lines : IProgress<string>
        {
            /// <summary>
            /// Lines are reported while the test thread waits and reads, hence a concurrent queue
            /// and an event that is set on END.
            /// </summary>
            public readonly ConcurrentQueue<string> All = new ConcurrentQueue<string>();
            readonly ManualResetEventSlim ended = new ManualResetEventSlim();

            public void Report(string value)
            {
                All.Enqueue(value);
                if (value.StartsWith("END|")) ended.Set();
            }

            public string[] WaitEnd()
            {
                // Fails the test if no END line arrives within 60 seconds; the array returned is a
                // snapshot taken at that moment.
                Assert.True(ended.Wait(TimeSpan.FromSeconds(60)), "no END line");
                return All.ToArray();
            }

            /// <summary>
            /// Matching includes the '|', so Starting("UPLOAD") finds "UPLOAD|data/notes.txt|11"
            /// but not a line beginning "UPLOADS".
            /// </summary>
            public string[] Starting(string kind) => All.Where(l => l.StartsWith(kind + "|")).ToArray();
        }

        /// <summary>
        /// Counts the file uploads in flight from the provider's START and END trace lines.
        /// </summary>
        sealed class InFlight : TraceListener
        {
            int now;
            public int Most;
            /// <summary>
            /// Partial writes are ignored; only whole lines are counted.
            /// </summary>
            public override void Write(string message) { }
            public override void WriteLine(string message)
            {
                // A line containing "] START " raises the in-flight count and records the highest
                // value seen; a line ending "] END" lowers it.
                if (message.Contains("] START ")) Most = Math.Max(Most, Interlocked.Increment(ref now));
                else if (message.EndsWith("] END")) Interlocked.Decrement(ref now);
            }
        }

        static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 12);

        /// <summary>
        /// The customer's DataLocation is UPLOAD, and each test uploads into a fresh job of it.
        /// </summary>
        async Task<(Customer, Job)> MakeJob()
        {
            var cust = await provider.UpdateCustomer(new Customer { Name = Unique("ucust"), DataLocation = DataLocationType.UPLOAD });
            var job = await provider.UpdateJob(new Job { Name = Unique("ujob"), CustomerId = cust.Id });
            return (cust, job);
        }

        /// <summary>
        /// Builds a data folder holding notes.txt (11 bytes), sub/raw.dat (4 bytes with a zero
        /// byte), sub/readme.dat (33 bytes of text) and CaseData/Mixed.TXT (4 bytes), plus a
        /// separate single.json (2 bytes). It returns the folder and the file as upload sources.
        /// </summary>
        static (DirectoryInfo, FileInfo) MakeSources()
        {
            var root = Directory.CreateTempSubdirectory("upload");
            var data = root.CreateSubdirectory("data");
            File.WriteAllText(Path.Combine(data.FullName, "notes.txt"), "plain notes");
            data.CreateSubdirectory("sub");
            File.WriteAllBytes(Path.Combine(data.FullName, "sub", "raw.dat"), new byte[] { 1, 2, 0, 3 });
            File.WriteAllText(Path.Combine(data.FullName, "sub", "readme.dat"), "text without an extension we know");
            File.WriteAllText(Path.Combine(data.CreateSubdirectory("CaseData").FullName, "Mixed.TXT"), "case");
            var single = new FileInfo(Path.Combine(root.FullName, "single.json"));
            File.WriteAllText(single.FullName, "{}");
            // Blob times come back in whole seconds, so files written just now could look newer than their blobs.
            foreach (var f in root.EnumerateFiles("*", SearchOption.AllDirectories)) f.LastWriteTimeUtc = DateTime.UtcNow.AddMinutes(-1);
            return (data, single);
        }

        /// <summary>
        /// Drains the async blob listing and sorts it by name, so checks do not depend on the
        /// listing order.
        /// </summary>
        async Task<BlobData[]> Blobs(string customerName, string jobName)
        {
            var list = new List<BlobData>();
            await foreach (var b in provider.ListJobBlobs(customerName, jobName)) list.Add(b);
            return list.OrderBy(b => b.Name).ToArray();
        }

        [Fact]
        public async Task Upload_SendsTreeAndFileThenOnlyWhatChanged()
        {
            var (cust, job) = await MakeJob();
            var (data, single) = MakeSources();
            var first = new Lines();
            var inFlight = new InFlight();
            Trace.Listeners.Add(inFlight);
            // Blob names are relative to the data folder's parent, as the START line shows. Tree
            // files therefore begin with "data/" and the lone file is just "single.json".
            await provider.StartJobUpload(new UploadParameters { JobId = job.Id, Sources = new FileSystemInfo[] { data, single } }, first);
            var lines = first.WaitEnd();
            Trace.Listeners.Remove(inFlight);
            // Between one and min(4, processor count) files may be uploading at once; on a
            // two-core machine that limit is 2.
            Assert.InRange(inFlight.Most, 1, Math.Min(4, Environment.ProcessorCount));
            Assert.StartsWith($"START|4|{job.Id}|{job.Name}|{data.Parent.FullName}", lines[0]);
            // Each UPLOAD line is name|bytes. Mixed.TXT arrives as mixed.txt while the folder
            // CaseData keeps its case.
            Assert.Equal(new[] { "UPLOAD|data/CaseData/mixed.txt|4", "UPLOAD|data/notes.txt|11", "UPLOAD|data/sub/raw.dat|4", "UPLOAD|data/sub/readme.dat|33", "UPLOAD|single.json|2" }, first.Starting("UPLOAD").OrderBy(l => l));
            // END|5|54|0|0 means five files and 54 bytes sent (4+11+4+33+2), with nothing skipped.
            Assert.StartsWith("END|5|54|0|0|", lines.Last());

            var blobs = await Blobs(cust.Name, job.Name);
            Assert.Equal(new[] { "data/CaseData/mixed.txt", "data/notes.txt", "data/sub/raw.dat", "data/sub/readme.dat", "single.json" }, blobs.Select(b => b.Name));
            // The two .dat files get different types, so for them the type does not come from the
            // extension alone: raw.dat holds a zero byte, while readme.dat holds only text.
            Assert.Equal(new[] { "text/plain", "text/plain", "application/octet-stream", "text/plain", "application/json" }, blobs.Select(b => b.ContentType));
            Assert.Equal(new long[] { 4, 11, 4, 33, 2 }, blobs.Select(b => b.Length));
            Assert.All(blobs, b => Assert.True(b.Created <= b.Modified && b.Modified > DateTime.UtcNow.AddMinutes(-5)));

            var notes = Path.Combine(data.FullName, "notes.txt");
            File.WriteAllText(notes, "changed notes");
            // notes.txt is rewritten to 13 bytes and dated five minutes ahead, so it is newer than
            // its blob. The other files keep the time set a minute in the past.
            File.SetLastWriteTimeUtc(notes, DateTime.UtcNow.AddMinutes(5));
            var again = new Lines();
            // With NewAndChangedOnly the second line must be BLOBLIST with the five existing
            // blobs, and unchanged files are reported as SKIP.
            await provider.StartJobUpload(new UploadParameters { JobId = job.Id, Sources = new FileSystemInfo[] { data, single }, NewAndChangedOnly = true }, again);
            lines = again.WaitEnd();
            Assert.StartsWith("BLOBLIST|5|", lines[1]);
            Assert.Equal(4, again.Starting("SKIP").Length);
            Assert.Equal("UPLOAD|data/notes.txt|13", Assert.Single(again.Starting("UPLOAD")));
            // END|1|13|4|43 means one file of 13 bytes sent and four skipped, totalling 4+4+33+2 =
            // 43 bytes.
            Assert.StartsWith("END|1|13|4|43|", lines.Last());
        }

        [Fact]
        public async Task Upload_FilesOnlyAndRefusals()
        {
            var (cust, job) = await MakeJob();
            var (data, single) = MakeSources();
            var run = new Lines();
            await provider.StartJobUpload(new UploadParameters { JobId = job.Id, Sources = new FileSystemInfo[] { single } }, run);
            // A second StartJobUpload for the same job while the first run has not been waited on
            // throws ApplicationException. Only single.json from the first run reaches storage.
            await Assert.ThrowsAsync<ApplicationException>(() => provider.StartJobUpload(new UploadParameters { JobId = job.Id, Sources = new FileSystemInfo[] { data } }, new Lines()));
            Assert.StartsWith("END|1|2|0|0|", run.WaitEnd().Last());
            Assert.Equal("single.json", Assert.Single(await Blobs(cust.Name, job.Name)).Name);

            // An unknown job id is refused in the same way.
            await Assert.ThrowsAsync<ApplicationException>(() => provider.StartJobUpload(new UploadParameters { JobId = "nobody", Sources = new FileSystemInfo[] { single } }, new Lines()));
        }

        [Fact]
        public async Task Cancel_EndsTheRunWithItsError()
        {
            var (_, job) = await MakeJob();
            var (data, _) = MakeSources();
            var run = new Lines();
            int id = await provider.StartJobUpload(new UploadParameters { JobId = job.Id, Sources = new FileSystemInfo[] { data } }, run);
            // Cancelling straight after the start returns true, and the run still ends with an END
            // line whose counts are zero. Afterwards both the same id and an unknown id give
            // false.
            Assert.True(provider.CancelUpload(id));
            Assert.StartsWith("END|0|0|0|0|", run.WaitEnd().Last());
            Assert.False(provider.CancelUpload(id));
            Assert.False(provider.CancelUpload(-1));

            // Reads the provider's private uploadList by reflection. The cancelled run must be its
            // single entry, with an OperationCanceledException as Error.
            var list = (System.Collections.IEnumerable)typeof(CalsaTroLicensingProvider).GetField("uploadList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(concrete);
            var upload = list.Cast<object>().Single();
            Assert.IsAssignableFrom<OperationCanceledException>(upload.GetType().GetProperty("Error").GetValue(upload));
        }

        [Fact]
        public async Task ListJobBlobs_NoContainerAndDuplicateNames()
        {
            var (cust, job) = await MakeJob();
            // A job that has had no uploads lists no blobs instead of throwing.
            Assert.Empty(await Blobs(cust.Name, job.Name));
            // A second customer with the same name but a new id makes the lookup by name
            // ambiguous, and the listing throws with "multiple customers" in its message.
            await provider.UpdateCustomer(new Customer { Name = cust.Name });
            var ex = await Assert.ThrowsAsync<Exception>(() => Blobs(cust.Name, job.Name));
            Assert.Contains("multiple customers", ex.Message);
        }

        [Fact]
        public async Task RunComparison_MatchesContainersToJobs()
        {
            var (cust, withContainer) = await MakeJob();
            var withoutContainer = await provider.UpdateJob(new Job { Name = Unique("nojob"), CustomerId = cust.Id });
            // Creates containers directly in the emulator: one named after a job, one matching no
            // job.
            var service = new BlobServiceClient(storage.ConnectionString);
            await service.GetBlobContainerClient(withContainer.Name).CreateAsync();
            var stray = Unique("stray");
            await service.GetBlobContainerClient(stray).CreateAsync();

            var comparison = await provider.RunComparison();
            // Within a Customer element, each Job element has a Name and a State. State 0 means
            // job and container both exist, 1 a container without a job, and 2 a job without a
            // container, which also carries the job's Id.
            var elem = comparison.Elements("Customer").Single(e => (string)e.Attribute("Id") == cust.Id);
            string State(string name) => (string)elem.Elements("Job").Single(e => (string)e.Attribute("Name") == name).Attribute("State");
            Assert.Equal("0", State(withContainer.Name));
            Assert.Equal("1", State(stray));
            Assert.Equal("2", State(withoutContainer.Name));
            Assert.Equal(withoutContainer.Id, (string)elem.Elements("Job").Single(e => (string)e.Attribute("State") == "2").Attribute("Id"));

            // A customer of a service without a storage setting has no connection string.
            using var plain = new LicensingServiceFixture();
            // A separate service without a storage setting gives its UPLOAD customer no connection
            // string, so RunComparison reports a NoConnect error for it. The Server customer gets
            // no element at all, as the Single check shows.
            using var unconnected = new CalsaTroLicensingProvider(plain.BaseAddress, "key", 10);
            var lone = await unconnected.UpdateCustomer(new Customer { Name = Unique("lone"), DataLocation = DataLocationType.UPLOAD });
            await unconnected.UpdateCustomer(new Customer { Name = Unique("server"), DataLocation = DataLocationType.Server });
            var error = Assert.Single((await unconnected.RunComparison()).Elements("Customer")).Element("Error");
            Assert.Equal(("NoConnect", "No connection string"), ((string)error.Attribute("Type"), error.Value));
        }
    }
}
