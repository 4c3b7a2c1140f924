/*
 * Runs the licensing service as a child dotnet process for the lifetime of a test class: it picks
 * a free port, launches the service, blocks until the service answers HTTP, and kills the whole
 * process tree on dispose. Derived fixtures can pass a storage connection, which is added as an
 * extra command-line setting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace RALRIRO.Licensing.Tests
{
    /// <summary>
    /// Starts the stand-in licensing service (stubs/LicensingService, built beside the tests) on a
    /// free loopback port, and stops it when the tests are done.
    /// </summary>
    public class LicensingServiceFixture : IDisposable
    {
        /// <summary>
        /// Found by walking up from the test output folder until the solution file is found.
        /// </summary>
        public static readonly string RepoRoot = FindRoot(AppContext.BaseDirectory);

        readonly Process process;

        public LicensingServiceFixture() : this(null) { }

        protected LicensingServiceFixture(string storageConnection)
        {
            BaseAddress = $"http://127.0.0.1:{FreePort()}/";
            // The build configuration is read from the output folder's parent, so
            // "bin/Debug/net10.0" gives "Debug". The service is then loaded from its own build
            // with that same configuration.
            var config = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            var dll = Path.Combine(RepoRoot, "stubs", "LicensingService", "bin", config, "net10.0", "LicensingService.dll");
            var args = new[] { dll, "--urls", BaseAddress, "--Logging:LogLevel:Default=Warning" };
            process = Start("dotnet", storageConnection == null ? args : args.Append("--StorageConnection=" + storageConnection).ToArray());
            // The constructor does not return until the service answers on its customers route.
            WaitFor(process, BaseAddress + "customers");
        }

        public string BaseAddress { get; }

        public static int FreePort()
        {
            // Binding port 0 lets the system choose a free port, which is read and released so the
            // service can bind to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static Process Start(string file, params string[] args)
        {
            var psi = new ProcessStartInfo(file) { UseShellExecute = false };
            // ArgumentList hands each argument over as-is, so addresses and settings need no
            // quoting.
            foreach (var a in args) psi.ArgumentList.Add(a);
            return Process.Start(psi);
        }

        public static void WaitFor(Process process, string url)
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
            // Retries every 250 ms. Any response, even an error status, ends the wait; a failure
            // is swallowed only within 60 seconds and while the process still runs, and otherwise
            // it propagates out of the constructor.
            for (var until = DateTime.UtcNow.AddSeconds(60); ; Thread.Sleep(250))
            {
                try
                {
                    using var resp = http.GetAsync(url).Result;
                    return;
                }
                catch (Exception) when (DateTime.UtcNow < until && !process.HasExited)
                {
                }
            }
        }

        public virtual void Dispose()
        {
            // Passing true also kills processes the service started.
            process.Kill(true);
            process.Dispose();
        }

        static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "Talritix.sln")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar)));
    }
}
