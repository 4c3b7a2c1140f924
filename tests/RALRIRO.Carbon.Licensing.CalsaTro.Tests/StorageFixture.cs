/*
 * Test fixture that runs a blob storage emulator for a test class and hands its connection string
 * to the base licensing-service fixture. The service then gives that string to every customer
 * stored without one. Disposal stops the service, then the emulator, then removes the emulator's
 * data folder.
 */
using System.Diagnostics;
using System.IO;
using RALRIRO.Licensing.Tests;

namespace RALRIRO.Carbon.Licensing.CalsaTro.Tests
{
    /// <summary>
    /// Starts Azurite (stubs/node_modules) on a free loopback port, then the stand-in licensing
    /// service with Azurite's connection string as its storage setting.
    /// </summary>
    public sealed class StorageFixture : LicensingServiceFixture
    {
        readonly Azurite azurite;

        /// <summary>
        /// Azurite has to exist before the base constructor runs so that its connection string can
        /// go to base(...). The private constructor then keeps the instance, which the public one
        /// could not do.
        /// </summary>
        public StorageFixture() : this(new Azurite()) { }

        StorageFixture(Azurite azurite) : base(azurite.ConnectionString) => this.azurite = azurite;

        /// <summary>
        /// Lets tests reach the emulator directly, for example to create containers.
        /// </summary>
        public string ConnectionString => azurite.ConnectionString;

        public override void Dispose()
        {
            base.Dispose();
            // Kill(true) ends the whole process tree. The folder is deleted only afterwards, so no
            // emulator process is still using it.
            azurite.Process.Kill(true);
            Directory.Delete(azurite.Location, true);
        }

        sealed class Azurite
        {
            public readonly Process Process;
            /// <summary>
            /// A fresh temporary folder per fixture, created by this initializer before the
            /// constructor body passes it as --location.
            /// </summary>
            public readonly string Location = Directory.CreateTempSubdirectory("azurite").FullName;
            public readonly string ConnectionString;

            public Azurite()
            {
                // The same port goes into both BlobEndpoint and --blobPort, so the connection
                // string points at the process being started.
                int port = FreePort();
                // Azurite's well-known development account.
                ConnectionString = "DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;" +
                    "AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;" +
                    $"BlobEndpoint=http://127.0.0.1:{port}/devstoreaccount1;";
                Process = Start(Path.Combine(RepoRoot, "stubs", "node_modules", ".bin", "azurite-blob"),
                    "--blobHost", "127.0.0.1", "--blobPort", port.ToString(), "--location", Location, "--silent", "--skipApiVersionCheck");
                // The process and the account's container-list URL on that port are handed to
                // WaitFor before the constructor returns.
                WaitFor(Process, $"http://127.0.0.1:{port}/devstoreaccount1?comp=list");
            }
        }
    }
}
