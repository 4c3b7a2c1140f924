/*
 * Drives LicensingClient against the licensing service that the fixture starts once for this
 * class. The tests cover sign-in calls that are always refused, MAC and product-key checks,
 * creating, linking, listing and deleting customers, jobs and users, password and account changes,
 * and the name-validation helpers. Every record gets fresh random ids and names, so tests sharing
 * the one service do not collide.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using RALRIRO.Licensing.Stdlib;
using Xunit;

namespace RALRIRO.Licensing.Tests
{
    public class LicensingClientTests : IClassFixture<LicensingServiceFixture>, IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of this class for each test, so each test gets its own
        /// client, which Dispose releases.
        /// </summary>
        readonly LicensingClient client;

        public LicensingClientTests(LicensingServiceFixture service)
        {
            // The fixture's address ends with '/', and that slash is trimmed before the address is
            // given to the client.
            client = new LicensingClient("Tests/1.0", "key", service.BaseAddress.TrimEnd('/'), 10);
        }

        public void Dispose() => client.Dispose();

        /// <summary>
        /// A GUID written as 32 hex digits without dashes.
        /// </summary>
        static string NewId() => Guid.NewGuid().ToString("N");

        [Fact]
        public async Task SignIns_AreAllRefusedAndCarryThisMachinesMac()
        {
            // The service never grants a licence: borrowing and freeing return LicenceUnavailable
            // with a message, but both still carry a MAC that this machine accepts.
            var borrow = await client.BorrowIdAuthenticate("someone", "pw");
            Assert.Equal(LicensingResult.LicenceUnavailable, borrow.Result);
            Assert.Contains("grants no licence", borrow.ErrorMessage);
            Assert.True(LicensingClient.IsMacSessionValid(borrow.Mac));

            var free = await client.FreeLicence("client-1");
            Assert.Equal(LicensingResult.LicenceUnavailable, free.Result);
            Assert.True(LicensingClient.IsMacSessionValid(free.Mac));

            // NameAuthenticate throws on refusal instead of returning a result.
            var ex = await Assert.ThrowsAsync<ApplicationException>(() => client.NameAuthenticate("someone", "pw"));
            Assert.Contains("grants no licence", ex.Message);
            // The request's text form must not reveal the password.
            Assert.DoesNotContain("secret", new NameAuthenticateRequest("someone", "secret").ToString());
        }

        [Fact]
        public void MacAndProductKeyChecks()
        {
            // Collects the addresses of the non-loopback interfaces that are not all zeros; the
            // Contains check passes if any one of them is accepted.
            var mac = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString()).Where(a => a.Any(c => c != '0')).ToArray();
            Assert.Contains(mac, LicensingClient.IsMacSessionValid);
            Assert.False(LicensingClient.IsMacSessionValid("0123456789AB"));
            Assert.False(LicensingClient.IsMacSessionValid(null));
            Assert.False(LicensingClient.IsProductKeyValid("ANY-KEY"));
        }

        [Fact]
        public async Task Records_RoundTripAndFollowTheirLinks()
        {
            string cid = NewId(), jid = NewId(), uid = NewId(), uid2 = NewId();
            string cname = "cust" + cid, jname = "job" + jid;
            // Upsert returns the stored record wrapped, with the record under Item.
            var stored = await client.UpsertCustomer(new Customer { Id = cid, Name = cname, DataLocation = DataLocationType.UPLOAD, Sunset = new DateTime(2030, 1, 2) });
            Assert.Equal(cname, stored.Item.Name);
            await client.UpsertJob(new Job { Id = jid, Name = jname, CustomerId = cid, VartreeNames = new[] { "v1" } });
            // A user is tied to a customer by the customer's name, yet the lookups below find the
            // link in both directions by id.
            await client.UpsertUser(new User { Id = uid, Name = "u" + uid, CloudCustomerNames = new[] { cname }, Roles = "a,b", PassHash = "AQI=", Uid = Guid.Empty });
            await client.UpsertUser(new User { Id = uid2, Name = "u" + uid2 });

            var cust = await client.GetCustomer(cid);
            Assert.Equal((DataLocationType?)DataLocationType.UPLOAD, cust.DataLocation);
            Assert.Equal(new DateTime(2030, 1, 2), cust.Sunset);
            Assert.Equal(new[] { "v1" }, (await client.GetJob(jid)).VartreeNames);
            var user = await client.GetUser(uid);
            Assert.Equal(("a,b", "AQI=", (Guid?)Guid.Empty), (user.Roles, user.PassHash, user.Uid));
            Assert.Contains((await client.ListCustomer()), c => c.Id == cid);
            Assert.Contains((await client.ListJob()), j => j.Id == jid);
            Assert.Contains((await client.ListUser()), u => u.Id == uid2);
            Assert.Equal(cid, Assert.Single(await client.GetCustomerByName(cname)).Id);
            Assert.Equal(jid, Assert.Single(await client.GetJobsByCustomerId(cid)).Id);
            Assert.Equal(uid, Assert.Single(await client.GetUsersByCustomerId(cid)).Id);
            Assert.Equal(cid, Assert.Single(await client.GetCustomersByUserId(uid)).Id);
            // Results follow the order of the requested ids, and unknown ids are skipped.
            Assert.Equal(new[] { uid2, uid }, (await client.GetMultiUser(new[] { uid2, "nobody", uid })).Select(u => u.Id));

            // Connecting twice still leaves one link, and the user then lists the job by name.
            await client.ConnectJobUser(jid, uid2);
            await client.ConnectJobUser(jid, uid2);
            Assert.Equal(new[] { jname }, (await client.GetUser(uid2)).JobNames);
            Assert.Equal(uid2, Assert.Single(await client.GetUsersByJobId(jid)).Id);
            Assert.Equal(jid, Assert.Single(await client.GetJobsByUserId(uid2)).Id);
            await client.DisconnectJobUser(jid, uid2);
            Assert.Empty(await client.GetJobsByUserId(uid2));

            var node = (await client.GetOrganisationTree()).Single(n => n.Id == cid);
            // Flattening the customer's node yields the customer first, then its job.
            Assert.Equal(new[] { (CosmosDocumentType.Customer, cid), (CosmosDocumentType.Job, jid) }, OrganisationNode.Flatten(node).Select(n => (n.DocType, n.Id)));

            // Delete reports true the first time and false once the record is gone. Deleting a
            // customer leaves its job, and the job's CustomerId, unchanged.
            Assert.True(await client.DeleteCustomer(cid));
            Assert.False(await client.DeleteCustomer(cid));
            Assert.Null(await client.GetCustomer(cid));
            Assert.Equal(cid, (await client.GetJob(jid)).CustomerId);
            Assert.True(await client.DeleteJob(jid));
            Assert.True(await client.DeleteUser(uid));
            Assert.False(await client.DeleteUser(uid));
        }

        [Fact]
        public async Task UnknownIds_GiveNullOrThrow()
        {
            // Single lookups of unknown ids give null and list lookups give empty, whereas linking
            // unknown ids, or upserting a user with no id, throws HttpRequestException.
            Assert.Null(await client.GetCustomer("nobody"));
            Assert.Null(await client.GetJob("nobody"));
            Assert.Null(await client.GetUser("nobody"));
            Assert.Empty(await client.GetUsersByJobId("nobody"));
            await Assert.ThrowsAsync<HttpRequestException>(() => client.ConnectJobUser("nobody", "nobody"));
            await Assert.ThrowsAsync<HttpRequestException>(() => client.UpsertUser(new User()));
        }

        [Fact]
        public async Task ReturnIdAndAccountCalls()
        {
            var id = NewId();
            await client.UpsertUser(new User { Id = id, Name = "n", Psw = "old", LoginCount = 1 });

            // ReturnId resets LoginCount from 1 to 0 and leaves it at 0 on a repeat; an unknown id
            // gives IdNotFound.
            var back = await client.ReturnId(id);
            Assert.Equal((LicensingResult.Success, (int?)0), (back.Result, back.LoginCount));
            Assert.Equal((int?)0, (await client.ReturnId(id)).LoginCount);
            Assert.Equal(LicensingResult.IdNotFound, (await client.ReturnId("nobody")).Result);

            // The result codes are the LicensingResult values: a wrong old password gives
            // BadPassword, success gives 0 and stores the new password, and an unknown id gives
            // IdNotFound.
            Assert.Equal((int)LicensingResult.BadPassword, (await client.ChangePassword(new ChangePasswordRequest { UserId = id, OldPassword = "wrong", NewPassword = "new" })).Code);
            Assert.Equal(0, (await client.ChangePassword(new ChangePasswordRequest { UserId = id, OldPassword = "old", NewPassword = "new" })).Code);
            Assert.Equal("new", (await client.GetUser(id)).Psw);
            Assert.Equal((int)LicensingResult.IdNotFound, (await client.ChangePassword(new ChangePasswordRequest { UserId = "nobody" })).Code);

            // UpdateAccount overwrites name, comment and email, then is read back through GetUser.
            Assert.Equal(0, (await client.UpdateAccount(new UpdateAccountRequest { UserId = id, UserName = "Nia", Comment = "c", Email = "n@example.org" })).Code);
            var user = await client.GetUser(id);
            Assert.Equal(("Nia", "c", "n@example.org"), (user.Name, user.Comment, user.Email));
            Assert.Equal((int)LicensingResult.IdNotFound, (await client.UpdateAccount(new UpdateAccountRequest { UserId = "nobody" })).Code);
        }

        [Fact]
        public void NameRules()
        {
            // Trims, lower-cases, drops punctuation and collapses runs of spaces and dashes into
            // one dash, so "  My -- Job!" becomes "my-job". When nothing usable is left, or the
            // input is null, the result is null.
            Assert.Equal("my-job", LicensingUtility.MakeContainerName("  My -- Job!"));
            Assert.Null(LicensingUtility.MakeContainerName("!!"));
            Assert.Null(LicensingUtility.MakeContainerName(null));
            // Two characters is too short and 64 too long, while a space inside is allowed here.
            Assert.True(LicensingUtility.IsContainerName("A B"));
            Assert.False(LicensingUtility.IsContainerName("ab"));
            Assert.False(LicensingUtility.IsContainerName(new string('a', 64)));

            // Account names must start with a letter, hold only letters and digits, and have more
            // than two characters.
            Assert.True(LicensingUtility.IsValidAccountName("abc1"));
            Assert.False(LicensingUtility.IsValidAccountName("[ab"));
            Assert.False(LicensingUtility.IsValidAccountName("ab"));
            Assert.False(LicensingUtility.IsValidAccountName("1abc"));
            Assert.False(LicensingUtility.IsValidAccountName(null));

            // Container names allow lower-case letters, digits and single dashes, not at the
            // start, so a double dash, a leading dash, capitals, an underscore or only two
            // characters are all refused.
            Assert.True(LicensingUtility.IsValidContainerName("my-job-1"));
            Assert.False(LicensingUtility.IsValidContainerName("my--job"));
            Assert.False(LicensingUtility.IsValidContainerName("-job"));
            Assert.False(LicensingUtility.IsValidContainerName("jo"));
            Assert.False(LicensingUtility.IsValidContainerName("My_Job"));

            // A simple blob name has no '/' and must be shorter than 128 characters. A full name
            // allows '/' between segments but no empty segment and no empty string.
            Assert.True(LicensingUtility.IsValidSimpleBlobName("data.txt"));
            Assert.False(LicensingUtility.IsValidSimpleBlobName("a/b"));
            Assert.False(LicensingUtility.IsValidSimpleBlobName(new string('a', 128)));
            Assert.True(LicensingUtility.IsValidFullBlobName("a/b/c.txt"));
            Assert.False(LicensingUtility.IsValidFullBlobName("a//b"));
            Assert.False(LicensingUtility.IsValidFullBlobName(""));
        }
    }
}
