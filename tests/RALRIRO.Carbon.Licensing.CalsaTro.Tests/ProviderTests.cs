/*
 * Integration tests that drive CalsaTroLicensingProvider against the licensing service run by
 * LicensingServiceFixture. They cover refused sign-ins, account changes, creating, reading,
 * listing and deleting records, user links, navigation data and the database report. xUnit shares
 * one fixture, and so one service and its data, across all tests of the class, but builds a new
 * class instance, and so a new provider, for each test. That is why every record name goes through
 * Unique and list checks filter to the test's own ids.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RALRIRO.Carbon.Licensing.CalsaTro;
using RALRIRO.Carbon.Licensing.Shared;
using RALRIRO.Carbon.Licensing.Shared.Entities;
using RALRIRO.Carbon.Shared;
using RALRIRO.Licensing.Tests;
using Xunit;

namespace RALRIRO.Carbon.Licensing.CalsaTro.Tests
{
    public class ProviderTests : IClassFixture<LicensingServiceFixture>, IDisposable
    {
        readonly ILicensingProvider provider;

        public ProviderTests(LicensingServiceFixture service)
        {
            provider = new CalsaTroLicensingProvider(service.BaseAddress, "key", 10);
        }

        /// <summary>
        /// The field is typed as the interface, so disposal goes through a cast to IDisposable.
        /// </summary>
        public void Dispose() => ((IDisposable)provider).Dispose();

        /// <summary>
        /// Appends the first 12 of the 32 lowercase hex digits of a new Guid, so Unique("id") gives
        /// "id" followed by 12 hex characters. This keeps names from clashing between tests that
        /// share the service.
        /// </summary>
        static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 12);

        /// <summary>
        /// Builds the cache path that must stay absent after refused sign-ins: the common
        /// application data folder, then "CalsaTro Software", then
        /// carbon-licence-cache-&lt;key&gt;-v5.json.
        /// </summary>
        static string CacheFile(string key) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CalsaTro Software", "carbon-licence-cache-" + key + "-v5.json");

        [Fact]
        public async Task SignIns_AreRefusedAndCacheNothing()
        {
            var id = Unique("id");
            // The service answers every sign-in with LicenceUnavailable. The provider surfaces an
            // ID sign-in as CarbonException code 130, both with and without skipCache.
            Assert.Equal(130, (await Assert.ThrowsAsync<CarbonException>(() => provider.LoginId(id, "pw"))).Code);
            Assert.Equal(130, (await Assert.ThrowsAsync<CarbonException>(() => provider.LoginId(id, "pw", skipCache: true))).Code);
            // Sign-in by name fails differently: it throws ApplicationException carrying the
            // service's own error text.
            var byName = await Assert.ThrowsAsync<ApplicationException>(() => provider.LoginName("someone", "pw"));
            Assert.Contains("grants no licence", byName.Message);
            // A free-licence request fails with code 136. Neither the id nor the "free" key may
            // leave a cache file behind.
            Assert.Equal(136, (await Assert.ThrowsAsync<CarbonException>(() => provider.GetFreeLicence("client"))).Code);
            Assert.False(File.Exists(CacheFile(id)));
            Assert.False(File.Exists(CacheFile("free")));
        }

        [Fact]
        public void NameAndDescription()
        {
            Assert.Equal("CalsaTro Software Licensing Provider", provider.Name);
            Assert.Equal("CalsaTroLicensingProvider 1.0.0.0 - CalsaTro Software licensing provider using a proprietary webservice", provider.Description);
        }

        [Fact]
        public async Task Account_LogoutPasswordAndUpdate()
        {
            // The user starts with LoginCount 2. LogoutId gives 1 and the first ReturnId gives 0.
            // The second ReturnId still gives 0 because the service holds the count at zero with
            // Math.Max instead of letting it reach -1.
            var user = await provider.UpdateUser(new User { Name = Unique("acct"), Psw = "old", LoginCount = 2 });
            Assert.Equal(1, await provider.LogoutId(user.Id));
            Assert.Equal(0, await provider.ReturnId(user.Id));
            Assert.Equal(0, await provider.ReturnId(user.Id));
            // For an unknown id the service answers IdNotFound, which the provider raises as
            // InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => provider.ReturnId("nobody"));

            // ChangePassword returns a result code: 4 when the old password does not match, 0 when
            // it matches and the password is replaced.
            Assert.Equal(4, await provider.ChangePassword(user.Id, "wrong", "new"));
            Assert.Equal(0, await provider.ChangePassword(user.Id, "old", "new"));
            Assert.Equal("new", (await provider.ReadUser(user.Id)).Psw);

            // UpdateAccount overwrites name, comment and email together, so passing null for
            // comment or email clears them. An unknown user gives code 2.
            Assert.Equal(0, await provider.UpdateAccount(user.Id, "Renamed", "a comment", "r@example.org"));
            var read = await provider.ReadUser(user.Id);
            Assert.Equal(("Renamed", "a comment", "r@example.org"), (read.Name, read.Comment, read.Email));
            Assert.Equal(2, await provider.UpdateAccount("nobody", "x", null, null));
        }

        [Fact]
        public async Task Records_CreateChangeReadListAndDelete()
        {
            // A new customer's id must parse as an eight-digit number from 30000000 to 39999999.
            // Jobs and users are checked below against the 2 and 1 ranges.
            var cust = await provider.UpdateCustomer(new Customer { Name = Unique("zcust"), DisplayName = "Z", DataLocation = DataLocationType.UPLOAD });
            Assert.InRange(int.Parse(cust.Id), 30000000, 39999999);
            cust.DisplayName = "Zed";
            // Updating with the returned record keeps its id, so this changes the same customer
            // instead of adding another. DataLocation UPLOAD must survive the round trip.
            var changed = await provider.UpdateCustomer(cust);
            Assert.Equal((cust.Id, "Zed", (DataLocationType?)DataLocationType.UPLOAD), (changed.Id, (await provider.ReadCustomer(cust.Id)).DisplayName, changed.DataLocation));
            var other = await provider.UpdateCustomer(new Customer { Name = Unique("acust") });

            // A job without a CustomerId is refused with code 138; one whose customer id is
            // unknown is refused with 140.
            Assert.Equal(138, (await Assert.ThrowsAsync<CarbonException>(() => provider.UpdateJob(new Job { Name = "j" }))).Code);
            Assert.Equal(140, (await Assert.ThrowsAsync<CarbonException>(() => provider.UpdateJob(new Job { Name = "j", CustomerId = "nobody" }))).Code);
            var job = await provider.UpdateJob(new Job { Name = Unique("job"), CustomerId = cust.Id, Cases = 10 });
            Assert.InRange(int.Parse(job.Id), 20000000, 29999999);
            job.Cases = 20;
            Assert.Equal((int?)20, (await provider.UpdateJob(job)).Cases);

            // The user is tied to the customer by name through CloudCustomerNames, not by id, and
            // Roles must come back in order.
            var user = await provider.UpdateUser(new User { Name = Unique("user"), CloudCustomerNames = new[] { cust.Name }, Roles = new[] { "a", "b" } });
            Assert.InRange(int.Parse(user.Id), 10000000, 19999999);
            Assert.Equal(new[] { "a", "b" }, user.Roles);

            // Reading the customer must bring back its one job and the one user that names it.
            var readCust = await provider.ReadCustomer(cust.Id);
            Assert.Equal(job.Id, Assert.Single(readCust.Jobs).Id);
            Assert.Equal(user.Id, Assert.Single(readCust.Users).Id);
            var readJob = await provider.ReadJob(job.Id);
            Assert.Equal(cust.Name, readJob.Customer.Name);
            // The user names no jobs, so the job has no users.
            Assert.Empty(readJob.Users);
            var readUser = await provider.ReadUser(user.Id);
            Assert.Equal(new[] { "a", "b" }, readUser.Roles);
            Assert.Equal(cust.Id, Assert.Single(readUser.Customers).Id);
            // An unknown id reads as null instead of throwing.
            Assert.Null(await provider.ReadCustomer("nobody"));
            Assert.Null(await provider.ReadJob("nobody"));
            Assert.Null(await provider.ReadUser("nobody"));

            // Other tests add customers to the same service, so only this test's two are kept. The
            // name "acust…" sorts before "zcust…", so expecting other before cust checks that
            // ListCustomers orders by name.
            var ours = new[] { cust.Id, other.Id };
            Assert.Equal(new[] { other.Id, cust.Id }, (await provider.ListCustomers()).Where(c => ours.Contains(c.Id)).Select(c => c.Id));
            Assert.Contains(await provider.ListJobs(), j => j.Id == job.Id);
            Assert.Contains(await provider.ListUsers(), u => u.Id == user.Id);

            // Delete returns 1 when a record was removed and 0 when its id is already gone.
            Assert.Equal(1, await provider.DeleteJob(job.Id));
            Assert.Equal(0, await provider.DeleteJob(job.Id));
            Assert.Equal(1, await provider.DeleteUser(user.Id));
            Assert.Equal(1, await provider.DeleteCustomer(other.Id));
            Assert.Equal(0, await provider.DeleteCustomer(other.Id));
        }

        [Fact]
        public async Task Relationships_ChangeWhatReadUserShows()
        {
            var cust = await provider.UpdateCustomer(new Customer { Name = Unique("rcust") });
            var job = await provider.UpdateJob(new Job { Name = Unique("rjob"), CustomerId = cust.Id });
            var u1 = await provider.UpdateUser(new User { Name = Unique("ru") });
            var u2 = await provider.UpdateUser(new User { Name = Unique("ru") });

            // Users are linked to the customer and the job after creation. The disconnect calls
            // below must remove only u1's links, leaving u2 still tied to the customer.
            await provider.ConnectCustomerChildUsers(cust.Id, new[] { u1.Id, u2.Id });
            await provider.ConnectJobChildUsers(job.Id, new[] { u1.Id });
            var r1 = await provider.ReadUser(u1.Id);
            Assert.Equal(cust.Id, Assert.Single(r1.Customers).Id);
            Assert.Equal(job.Id, Assert.Single(r1.Jobs).Id);
            Assert.Equal(2, (await provider.ReadCustomer(cust.Id)).Users.Length);

            await provider.DisconnectCustomerChildUser(cust.Id, u1.Id);
            await provider.DisconnectJobChildUser(job.Id, u1.Id);
            r1 = await provider.ReadUser(u1.Id);
            Assert.Empty(r1.Customers);
            Assert.Empty(r1.Jobs);
            Assert.Single((await provider.ReadUser(u2.Id)).Customers);
        }

        [Fact]
        public async Task NavigationData_LinksCustomersJobsAndUsers()
        {
            // job2 is inactive and is the only job the user names. So the navigation data must
            // show Inactive and the user id on job2, and no user ids on job1.
            var cust = await provider.UpdateCustomer(new Customer { Name = Unique("ncust"), DisplayName = "Nav" });
            var job1 = await provider.UpdateJob(new Job { Name = Unique("njob"), CustomerId = cust.Id });
            var job2 = await provider.UpdateJob(new Job { Name = Unique("njob"), CustomerId = cust.Id, Inactive = true });
            var user = await provider.UpdateUser(new User { Name = Unique("nuser"), Email = "n@example.org", CloudCustomerNames = new[] { cust.Name }, JobNames = new[] { job2.Name } });

            var nav = await provider.GetNavigationData();
            var ncust = nav.Customers.Single(c => c.Id == cust.Id);
            Assert.Equal("Nav", ncust.DisplayName);
            // The order of JobIds is not fixed, so both sides are sorted before comparing.
            Assert.Equal(new[] { job1.Id, job2.Id }.OrderBy(i => i), ncust.JobIds.OrderBy(i => i));
            Assert.Equal(new[] { user.Id }, ncust.UserIds);
            var njob2 = nav.Jobs.Single(j => j.Id == job2.Id);
            Assert.Equal((cust.Id, true, user.Id), (njob2.CustomerId, njob2.Inactive, Assert.Single(njob2.UserIds)));
            Assert.Empty(nav.Jobs.Single(j => j.Id == job1.Id).UserIds);
            var nuser = nav.Users.Single(u => u.Id == user.Id);
            Assert.Equal(new[] { cust.Id }, nuser.CustomerIds);
            Assert.Equal(new[] { job2.Id }, nuser.JobIds);
            Assert.Equal("n@example.org", nuser.Email);
            // Users must come ordered by upper-cased name under ordinal comparison; comparing the
            // list with its own sorted copy checks exactly that.
            Assert.Equal(nav.Users.Select(u => u.Name.ToUpperInvariant()).OrderBy(n => n, StringComparer.Ordinal), nav.Users.Select(u => u.Name.ToUpperInvariant()));
        }

        [Fact]
        public async Task DatabaseReport_FindsBrokenLinks()
        {
            // Sets up three faults: a customer with no jobs, a job whose customer is deleted
            // afterwards, and a user naming a customer that does not exist.
            var lonely = await provider.UpdateCustomer(new Customer { Name = Unique("lonely") });
            var gone = await provider.UpdateCustomer(new Customer { Name = Unique("gone") });
            var orphan = await provider.UpdateJob(new Job { Name = Unique("orphan"), CustomerId = gone.Id });
            await provider.DeleteCustomer(gone.Id);
            var ghost = Unique("ghost");
            var user = await provider.UpdateUser(new User { Name = Unique("ruser"), CloudCustomerNames = new[] { ghost } });

            var report = await provider.GetDatabaseReport();
            // In this report level 1 marks the customer and job faults and level 2 the user
            // faults. The orphan job's entry keeps the deleted customer's id.
            Assert.Contains(report, r => r.Level == 1 && r.CustomerId == lonely.Id && r.JobId == null && r.Message.Contains("has no jobs"));
            Assert.Contains(report, r => r.Level == 1 && r.CustomerId == gone.Id && r.JobId == orphan.Id && r.Message.Contains("not found"));
            Assert.Contains(report, r => r.Level == 2 && r.UserId == user.Id && r.Message.Contains(ghost));
            // The missing customer gives two level-2 entries: one tied to the user, and one
            // without a UserId whose message names the customer.
            Assert.Contains(report, r => r.Level == 2 && r.UserId == null && r.Message == $"Customer '{ghost}' is named in user cloud customers but does not exist");
        }
    }
}
