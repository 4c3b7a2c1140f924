/*
 * Implements a licensing provider over a remote licensing web service client, turning its
 * responses into the shared licence, customer, job and user models, and uploads job files to Azure
 * Blob Storage. Logins first look for a per-key JSON cache file under the common application data
 * folder. Only when none is usable do they call the service, and they write the response back when
 * its roles allow caching; the cache keeps the password as a salted PBKDF2 hash. CRUD methods
 * fetch a service record, copy fields onto it, upsert it and map the result back through the
 * static mapper helpers. Each upload runs on its own background thread, tracked in an in-memory
 * list by a random id, and reports progress as pipe-separated text lines.
 */
using Azure.Storage.Blobs;

using RALRIRO.Carbon.Licensing.Shared;
using RALRIRO.Carbon.Licensing.Shared.Entities;
using RALRIRO.Carbon.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using LicenseKey = RALRIRO.Licensing.Stdlib;

namespace RALRIRO.Carbon.Licensing.CalsaTro
{
	public class CalsaTroLicensingProvider : ILicensingProvider, IDisposable
	{
		/// <summary>
		/// Upper bound on files uploaded at once; the real degree is the smaller of this and the
		/// processor count, so a 2-core machine uploads 2 files at a time.
		/// </summary>
		private const int MaxParallelUploads = 4;
		/// <summary>
		/// Number of leading bytes read from a file to guess text or binary when its extension has
		/// no mime entry.
		/// </summary>
		private const int TasteLength = 256;
		private const string MimeBinary = "application/octet-stream";
		private const string MimeText = "text/plain";

		/// <summary>
		/// The free licence is cached under this fixed key and password, so every free login on a
		/// machine shares one cache file.
		/// </summary>
		private const string FreeCacheId = "free";
		private const string FreeCachePassword = "free";

		/// <summary>
		/// Shared by all instances and filled on first use of CacheDir, so the folder lookup and
		/// creation happen once per process.
		/// </summary>
		private static DirectoryInfo _cachedir;

		#region Fields

		/// <summary>
		/// Created lazily by the Client property and reset to null by Dispose, so a later call
		/// builds a new client.
		/// </summary>
		private LicenseKey.LicensingClient _client;
		private readonly string _licbase;
		private readonly string _apikey;
		/// <summary>
		/// Seconds passed to the service client; the constructor keeps 20 when no timeout is
		/// supplied.
		/// </summary>
		private readonly int _timeout = 20;
		private readonly string _mimeurl;
		/// <summary>
		/// Every upload started by this instance, running or finished. StartJobUpload uses it to
		/// refuse a second concurrent upload of the same job, and CancelUpload uses it to find an
		/// upload by id. Entries stay after completion with IsRunning false.
		/// </summary>
		private readonly List<UploadTData> uploadList = new();

		/// <summary>
		/// From mime-types.xml, when no mime list address is given
		/// </summary>
		private const string MimeUrl = "https://files.example/reference/mime-types.xml";

		/// <summary>
		/// Mime lookup table by extension to mime-type.
		/// </summary>
		private XDocument mimedoc;

		#endregion Fields

		/// <summary>
		/// Base address and API key go to the service client unchanged, including null; timeout and
		/// mime list address fall back to 20 seconds and the MimeUrl constant.
		/// </summary>
		[Description("CalsaTro Software licensing provider using a proprietary webservice")]
		public CalsaTroLicensingProvider(
			  [Description("Licensing web service base address")]
			  [DefaultValue("https://licensing.example/licensing2/")]
			  string licensingBaseAddress = null,
			  [Description("Licensing API key")]
			  string apikey = null,
			  [Description("Web service timeout seconds")]
			  [DefaultValue(20)]
			  int? timeout = null,
			  [Description("Mime types list address")]
			  [DefaultValue(MimeUrl)]
			  string mimeUrl = null
			)
		{
			_apikey = apikey;
			_licbase = licensingBaseAddress;
			_timeout = timeout ?? _timeout;
			_mimeurl = mimeUrl ?? MimeUrl;
		}

		public void Dispose() => Dispose(true);

		/// <summary>
		/// Disposes only the lazily created service client; nothing else here holds unmanaged
		/// resources.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (disposing)
			{
				this._client?.Dispose();
				this._client = null;
			}
		}

		public string Name => "CalsaTro Software Licensing Provider";

		public string Description
		{
			get
			{
				Type me = GetType();
				Assembly asm = me.Assembly;
				AssemblyName asmnam = asm.GetName();
				var desc = asm.GetCustomAttribute<AssemblyDescriptionAttribute>().Description;
				return $"{me.Name} {asmnam.Version} - {desc}";
			}
		}

		public async Task<LicenceFull> LoginId(string userId, string password, bool skipCache = false)
		{
			// With skipCache false, a cache file for this id whose password hash, MAC session,
			// product key and age all pass is returned without any service call.
			LicenseKey.AuthenticateResponse authresp = skipCache ? null : TryLoadUserCacheFile(userId, password);
			if (authresp == null)
			{
				authresp = await Client.BorrowIdAuthenticate(userId, password);
				if (authresp.Result != LicenseKey.LicensingResult.Success)
				{
					// Service-side failure becomes an exception with code 130 carrying the
					// service's error message; nothing is cached in that case.
					throw new CarbonException(130, $"Account Id '{userId}' authentication failed: {authresp.ErrorMessage}");
				}
				// A sunset strictly before today's local date is expired; a sunset equal to today
				// still logs in.
				if (authresp.Sunset < DateTime.Now.Date)
				{
					throw new CarbonException(132, $"Account Id '{userId}' licence expired on {authresp.Sunset:yyyy-MM-dd}");
				}

				// If the user has a cache setting in their roles then write the cache
				int cachedays = GetCacheDays(authresp);
				// GetCacheDays returns 0 for a NOCACHE role, so such users never get a cache file
				// written.
				if (cachedays > 0)
					WriteCache(userId, authresp, password);
			}

			LicenceFull licence = AuthRespToLicence(authresp);
			return licence;
		}

		public async Task<LicenceFull> LoginName(string userName, string password, bool skipCache = false)
		{
			// Always goes to the service and never reads or writes the cache; only the sunset date
			// is checked here.
			var authresp = await Client.NameAuthenticate(userName, password);
			if (authresp.Sunset < DateTime.Now.Date)
			{
				throw new CarbonException(134, $"The licence expired on {authresp.Sunset:yyyy-MM-dd}");
			}

			var licence = AuthRespToLicence(authresp);
			return licence;
		}

		public async Task<LicenceFull> GetFreeLicence(string clientIdentifier = null, bool skipCache = false)
		{
			// Same cache flow as LoginId, but keyed by the fixed free id and password, so the
			// clientIdentifier plays no part in finding a cached licence.
			var authresp = skipCache ? null : TryLoadUserCacheFile(FreeCacheId, FreeCachePassword);
			if (authresp == null)
			{
				authresp = await Client.FreeLicence(clientIdentifier);
				if (authresp.Result != LicenseKey.LicensingResult.Success)
				{
					throw new CarbonException(136, $"Failed to retrieve a free Carbon licence: {authresp.ErrorMessage}");
				}

				int cachedays = GetCacheDays(authresp);
				if (cachedays > 0)
					WriteCache(FreeCacheId, authresp, FreeCachePassword);
			}

			var licence = AuthRespToLicence(authresp);
			return licence;
		}

		/// <summary>
		/// Old versions of carbon call LogoutId even when there is no login
		/// </summary>
		public async Task<int> LogoutId(string userId)
		{
			// When a cache file exists, it returns 1 at once without contacting the service and
			// leaves the file in place; only when no file exists does it go on to return the id to
			// the service.
			if (CacheFileExists(userId))
				return 1;
			return await ReturnId(userId);
		}

		public async Task<int> ReturnId(string userId)
		{
			// Deletes the local cache first, so the next LoginId for this id has to authenticate
			// against the service again.
			CacheFileDelete(userId);

			var authresp = await Client.ReturnId(userId);

			// Passes back the service's login count from the return response.
			return authresp.LoginCount.Value;
		}

		public async Task<int> ChangePassword(string userId, string oldPassword, string newPassword)
		{
			// Use the provided username/password to create a new password
			LicenseKey.ChangePasswordRequest request = new LicenseKey.ChangePasswordRequest
			{
				UserId = userId,
				OldPassword = oldPassword,
				NewPassword = newPassword
			};

			// Returns the service's error code as is; any meaning of the code values belongs to
			// the service.
			LicenseKey.ErrorResponse response = await Client.ChangePassword(request);
			return response.Code;
		}

		public async Task<int> UpdateAccount(string userId, string userName, string comment, string email)
		{
			LicenseKey.UpdateAccountRequest request = new()
			{
				UserId = userId,
				UserName = userName,
				Comment = comment,
				Email = email
			};

			LicenseKey.ErrorResponse response = await Client.UpdateAccount(request);
			return response.Code;
		}

		#region Navigation Data

		public async Task<NavData> GetNavigationData()
		{
			// The three lists are filled from the organisation tree and the user list, then
			// cross-linked by id in later passes.
			List<NavCustomer> custlist = new();
			List<NavJob> joblist = new();
			List<NavUser> userlist = new();

			var orgs = await Client.GetOrganisationTree();

			foreach (var root in orgs)
			{
				// Tracks the most recent customer in flattened order, so each job is attached to
				// the nearest customer before it; a job that comes before any customer in its tree
				// gets a null CustomerId.
				string lastCustid = null;
				foreach (var node in LicenseKey.OrganisationNode.Flatten(root))
				{
					if (node.DocType == LicenseKey.CosmosDocumentType.Customer)
					{
						NavCustomer ncust = new() { Id = node.Id, Name = node.Name, DisplayName = node.DisplayName, Inactive = node.Inactive };
						custlist.Add(ncust);
						lastCustid = node.Id;
					}
					else if (node.DocType == LicenseKey.CosmosDocumentType.Job)
					{
						NavJob njob = new() { Id = node.Id, Name = node.Name, DisplayName = node.DisplayName, Inactive = node.Inactive, VartreeNames = null, CustomerId = lastCustid };
						joblist.Add(njob);
					}
				}

				// Reset so a job in the next root tree cannot inherit a customer from the previous
				// tree.
				lastCustid = null;
			}

			foreach (var cust in custlist)
			{
				// Each customer's job ids come from the jobs that recorded that customer while the
				// tree was flattened.
				cust.JobIds = joblist.Where(j => j.CustomerId == cust.Id).Select(j => j.Id).ToArray();
			}

			foreach (var user in userlist)
			{
				user.CustomerIds = custlist.Where(c => c.UserIds.Contains(user.Id)).Select(u => u.Id).ToArray();
			}

			// Users are linked by name, not id: a customer is included when its Name appears in
			// the user's CloudCustomerNames, and a job when its Name appears in the user's
			// JobNames.
			var users = await Client.ListUser();
			for (int i = 0; i < users.Length; i++)
			{
				var user = users[i];
				NavUser nuser = new()
				{
					Id = user.Id,
					Name = user.Name,
					Email = user.Email,
					IsDisabled = user.IsDisabled,
					CustomerIds = custlist.Where(c => user.CloudCustomerNames.Any(ccn => ccn == c.Name)).Select(c => c.Id).ToArray(),
					JobIds = joblist.Where(j => user.JobNames.Any(ujn => ujn == j.Name)).Select(j => j.Id).ToArray()
				};

				userlist.Add(nuser);
			}

			// Reverse links are built from the user side, so customer.UserIds and job.UserIds
			// agree with the user entries built above.
			foreach (var cust in custlist)
			{
				cust.UserIds = userlist.Where(u => u.CustomerIds.Contains(cust.Id)).Select(u => u.Id).ToArray();
			}

			foreach (var job in joblist)
			{
				job.UserIds = userlist.Where(u => u.JobIds.Contains(job.Id)).Select(u => u.Id).ToArray();
			}

			// All three arrays are sorted on the upper-cased name, so ordering ignores case; for
			// example "beta" sorts after "Alpha".
			return new NavData
			{
				Customers = custlist.OrderBy(c => c.Name.ToUpperInvariant()).ToArray(),
				Jobs = joblist.OrderBy(c => c.Name.ToUpperInvariant()).ToArray(),
				Users = userlist.OrderBy(c => c.Name.ToUpperInvariant()).ToArray()
			};
		}

		#endregion Navigation Data

		#region Reports

		public async Task<ReportItem[]> GetDatabaseReport()
		{
			// All three lists are requested at once and awaited together, so the report costs one
			// round of waiting instead of three.
			Task<LicenseKey.Customer[]> tcust = this.Client.ListCustomer();
			Task<LicenseKey.Job[]> tjob = this.Client.ListJob();
			Task<LicenseKey.User[]> tuser = this.Client.ListUser();

			await Task.WhenAll(tcust, tjob, tuser).ConfigureAwait(false);

			List<ReportItem> list = new();

			// Cust with no jobs
			foreach (var cust in tcust.Result)
			{
				// First argument 1 marks customer and job structure problems; user-name problems
				// further down use 2.
				int jobcount = tjob.Result.Count(j => j.CustomerId == cust.Id);
				if (jobcount == 0)
					list.Add(new ReportItem(1, cust.Id, null, null, $"Customer '{cust.Name}' has no jobs"));
			}

			// Jobs with no customer
			foreach (var job in tjob.Result)
			{
				// A job whose CustomerId matches no listed customer is reported with that dangling
				// id in the customer slot.
				bool custexist = tcust.Result.Any(c => c.Id == job.CustomerId);
				if (!custexist)
					list.Add(new ReportItem(1, job.CustomerId, job.Id, null, $"Job '{job.Name}' parent customer Id {job.CustomerId} not found"));
			}

			// Users with non-existant cloud customer names
			HashSet<string> clist = new();
			foreach (var user in tuser.Result)
			{
				foreach (string ccn in user.CloudCustomerNames)
				{
					int count = tcust.Result.Count(c => c.Name == ccn);
					if (count == 0)
					{
						clist.Add(ccn);
						list.Add(new ReportItem(2, null, null, user.Id, $"User '{user.Name}' cloud customer name '{ccn}' does not exist"));
					}
				}
			}

			// Summary rows for missing names are added after all user rows, sorted
			// case-insensitively.
			foreach (string name in clist.OrderBy(c => c.ToUpperInvariant()))
			{
				list.Add(new ReportItem(2, null, null, null, $"Customer '{name}' is named in user cloud customers but does not exist"));
			}

			return list.ToArray();
		}

		#endregion Reports

		#region Customer CRUD

		public async Task<Customer> ReadCustomer(string customerId)
		{
			LicenseKey.Customer liccust = await Client.GetCustomer(customerId);
			// An unknown id returns null before the related job and user lookups are made.
			if (liccust == null) return null;

			Customer cust = FromLicCustomer(liccust);

			// Jobs and users for the customer are fetched in parallel; the mapper left both arrays
			// empty.
			Task<LicenseKey.Job[]> t1 = Client.GetJobsByCustomerId(cust.Id);
			Task<LicenseKey.User[]> t2 = Client.GetUsersByCustomerId(cust.Id);
			await Task.WhenAll(t1, t2);

			// Jobs are sorted by upper-cased name, then by CustomerId to break ties between equal
			// names.
			cust.Jobs = t1.Result.Select(j => FromLicJob(j)).OrderBy(j => j.Name.ToUpperInvariant()).ThenBy(j => j.CustomerId).ToArray();
			cust.Users = t2.Result.Select(u => FromLicUser(u)).OrderBy(u => u.Name.ToUpperInvariant()).ToArray();

			return cust;
		}

		public async Task<Customer[]> ListCustomers()
		{
			LicenseKey.Customer[] liccusts = await this.Client.ListCustomer();

			return liccusts.Select(c => FromLicCustomer(c)).OrderBy(c => c.Name.ToUpperInvariant()).ToArray();
		}

		public async Task<Customer> UpdateCustomer(Customer customer)
		{
			LicenseKey.Customer cust;
			// A null Id creates a record whose new id is a random number from 30000000 to 39999999
			// (Random.Next excludes the upper bound); customers, jobs and users use separate
			// ranges, so the first digit shows the kind of record.
			if (customer.Id == null)
			{
				cust = new LicenseKey.Customer();
				var rand = new Random();
				cust.Id = rand.Next(30000000, 40000000).ToString();
			}
			else
			{
				// For an existing id the service record is loaded first, so fields not assigned
				// below, such as StorageKey and Logo, keep their stored values.
				cust = await Client.GetCustomer(customer.Id);
			}

			cust.Name = customer.Name;
			cust.DisplayName = customer.DisplayName;
			cust.CloudCustomerNames = customer.CloudCustomerNames;
			cust.Comment = customer.Comment;
			cust.Corporation = customer.Corporation;
			cust.Credits = customer.Credits;
			cust.Inactive = customer.Inactive;
			cust.Info = customer.Info;

			cust.Psw = customer.Psw;

			cust.Sequence = customer.Sequence;
			cust.SignInLogo = customer.SignInLogo;
			cust.SignInNote = customer.SignInNote;
			cust.Spent = customer.Spent;
			cust.Sunset = customer.Sunset;
			// A null DataLocation in the input keeps the record's current location instead of
			// clearing it.
			cust.DataLocation = (LicenseKey.DataLocationType?)customer.DataLocation ?? cust.DataLocation;

			await Client.UpsertCustomer(cust);

			// The result is mapped from the record that was sent, so it carries no jobs or users.
			return FromLicCustomer(cust);
		}

		public Task<string[]> ValidateCustomer(string customerId) => throw new NotImplementedException("No implemented: ValidateCustomer");

		public async Task<int> DeleteCustomer(string id)
		{
			var deleted = await Client.DeleteCustomer(id);
			// The service's boolean result becomes a count of 1 or 0.
			return deleted ? 1 : 0;
		}

		#endregion

		#region Customer Relationship

		public Task<Customer> ConnectCustomerChildJobs(string customerId, string[] jobIds)
			=> throw new NotSupportedException("Changing customer and job relationships is not permitted after they have been created.");

		public Task<Customer> DisconnectCustomerChildJob(string customerId, string jobId)
			=> throw new NotSupportedException("Changing customer and job relationships is not permitted after they have been created.");

		/// <summary>
		/// The link between a customer and a user is the customer's Name in the user's
		/// CloudCustomerNames, so connecting edits each user record, not the customer.
		/// </summary>
		public async Task<Customer> ConnectCustomerChildUsers(string customerId, string[] userIds)
		{
			LicenseKey.Customer cust = await this.Client.GetCustomer(customerId);
			LicenseKey.User[] users = await this.Client.GetMultiUser(userIds);
			foreach (var user in users)
			{
				// Users that already name the customer are left alone and not upserted again.
				if (!user.CloudCustomerNames.Contains(cust.Name))
				{
					// The name is prepended and the list re-sorted case-insensitively; for example
					// ["b","D"] plus "C" becomes ["b","C","D"].
					user.CloudCustomerNames = new[] { cust.Name }.Concat(user.CloudCustomerNames).OrderBy(c => c.ToUpperInvariant()).ToArray();
					await this.Client.UpsertUser(user);
				}
			}
			return FromLicCustomer(cust);
		}

		public async Task<Customer> DisconnectCustomerChildUser(string customerId, string userId)
		{
			LicenseKey.Customer cust = await this.Client.GetCustomer(customerId);
			LicenseKey.User user = await this.Client.GetUser(userId);

			if (user.CloudCustomerNames.Contains(cust.Name))
			{
				// Except drops every copy of the name and also removes any other duplicate names;
				// the list is then re-sorted case-insensitively.
				user.CloudCustomerNames = user.CloudCustomerNames.Except(new[] { cust.Name }).OrderBy(c => c.ToUpperInvariant()).ToArray();
				await this.Client.UpsertUser(user);
			}
			return FromLicCustomer(cust);

		}



		#endregion Customer Relationship

		#region Job CRUD

		public async Task<Job> ReadJob(string jobId)
		{
			// An unknown job id returns null before the user and customer lookups.
			LicenseKey.Job licjob = await Client.GetJob(jobId);
			if (licjob == null) return null;

			Job job = FromLicJob(licjob);

			LicenseKey.User[] licusers = await Client.GetUsersByJobId(job.Id);
			job.Users = licusers.Select(u => FromLicUser(u)).OrderBy(u => u.Name.ToUpperInvariant()).ToArray();

			// The parent customer is loaded only when the job records one; otherwise job.Customer
			// stays null as set by the mapper.
			if (licjob.CustomerId != null)
			{
				LicenseKey.Customer liccust = await Client.GetCustomer(licjob.CustomerId);
				job.Customer = FromLicCustomer(liccust);
			}

			return job;
		}

		public async Task<Job[]> ListJobs()
		{
			LicenseKey.Job[] licjobs = await this.Client.ListJob();

			return licjobs.Select(j => FromLicJob(j)).OrderBy(j => j.Name.ToUpperInvariant()).ToArray();
		}

		public async Task<Job> UpdateJob(Job job)
		{
			LicenseKey.Job ujob;
			// A new job gets a random id from 20000000 to 29999999, the range kept apart from
			// customers and users.
			if (job.Id == null)
			{
				ujob = new LicenseKey.Job();
				var rand = new Random();
				ujob.Id = rand.Next(20000000, 30000000).ToString();
			}
			else
			{
				ujob = await Client.GetJob(job.Id);
			}

			// The parent customer must be given and must exist before any other field is copied;
			// codes 138 and 140 separate a missing id from an unknown customer.
			ujob.CustomerId = job.CustomerId;
			if (ujob.CustomerId == null)
				throw new CarbonException(138, "Update Job Customer Id is not specified");
			LicenseKey.Customer cust = await Client.GetCustomer(ujob.CustomerId);
			if (cust == null)
				throw new CarbonException(140, $"Update Job Id {ujob.Id} parent Customer Id {ujob.CustomerId} is not found");

			ujob.Name = job.Name;
			ujob.DisplayName = job.DisplayName;
			ujob.VartreeNames = job.VartreeNames;
			ujob.Cases = job.Cases;
			ujob.DashboardsFirst = job.DashboardsFirst;
			ujob.Description = job.Description;
			ujob.Inactive = job.Inactive;
			ujob.Info = job.Info;
			ujob.IsMobile = job.IsMobile;
			ujob.Logo = job.Logo;
			ujob.Sequence = job.Sequence;
			ujob.Url = job.Url;

			await Client.UpsertJob(ujob);

			return FromLicJob(ujob);
		}

		public async Task<int> DeleteJob(string id)
		{
			var deleted = await Client.DeleteJob(id);
			return deleted ? 1 : 0;
		}

		#endregion

		#region Job Relationship

		/// <summary>
		/// Each user is linked through its own service call, one after another; the returned job is
		/// mapped from the record read before the links and so carries no users.
		/// </summary>
		public async Task<Job> ConnectJobChildUsers(string jobId, string[] userIds)
		{
			LicenseKey.Job licjob = await this.Client.GetJob(jobId);
			foreach (string userId in userIds)
			{
				await this.Client.ConnectJobUser(licjob.Id, userId);
			}
			return FromLicJob(licjob);
		}

		public async Task<Job> DisconnectJobChildUser(string jobId, string userId)
		{
			LicenseKey.Job licjob = await this.Client.GetJob(jobId);
			await this.Client.DisconnectJobUser(licjob.Id, userId);
			return FromLicJob(licjob);
		}
		public Task<string[]> ValidateJob(string jobId) => throw new NotImplementedException("No implemented: ValidateJob");

		#endregion

		#region User CRUD

		public async Task<User> ReadUser(string userId)
		{
			LicenseKey.User licuser = await Client.GetUser(userId);
			if (licuser == null) return null;

			User user = FromLicUser(licuser);

			Task<LicenseKey.Job[]> t1 = Client.GetJobsByUserId(user.Id);
			Task<LicenseKey.Customer[]> t2 = Client.GetCustomersByUserId(user.Id);
			await Task.WhenAll(t1, t2);

			user.Jobs = t1.Result.Select(j => FromLicJob(j)).OrderBy(j => j.Name.ToUpperInvariant()).ThenBy(j => j.CustomerId).ToArray();
			user.Customers = t2.Result.Select(c => FromLicCustomer(c)).OrderBy(c => c.Name.ToUpperInvariant()).ToArray();

			return user;
		}

		public async Task<User[]> ListUsers()
		{
			LicenseKey.User[] licusers = await this.Client.ListUser();

			return licusers.Select(u => FromLicUser(u)).OrderBy(u => u.Name.ToUpperInvariant()).ToArray();
		}

		public async Task<User> UpdateUser(User user)
		{
			LicenseKey.User licuser;
			if (user.Id == null)
			{
				licuser = new LicenseKey.User();
				var rand = new Random();
				// A new user gets a random id from 10000000 to 19999999, the range kept apart from
				// jobs and customers.
				licuser.Id = rand.Next(10000000, 20000000).ToString();
			}
			else
			{
				licuser = await Client.GetUser(user.Id);
			}

			licuser.Name = user.Name;
			licuser.Email = user.Email;
			licuser.Comment = user.Comment;

			licuser.CloudCustomerNames = user.CloudCustomerNames;
			licuser.JobNames = user.JobNames;
			licuser.VartreeNames = user.VartreeNames;
			licuser.DashboardNames = user.DashboardNames;

			// A null DataLocation keeps the stored value, as in UpdateCustomer.
			licuser.DataLocation = (LicenseKey.DataLocationType?)user.DataLocation ?? licuser.DataLocation;
			licuser.Filter = user.Filter;
			licuser.IsDisabled = user.IsDisabled;
			licuser.LastLogin = user.LastLogin;
			licuser.LoginCount = user.LoginCount;
			licuser.LoginMacs = user.LoginMacs;
			licuser.LoginMax = user.LoginMax;
			licuser.MaxJobs = user.MaxJobs;
			licuser.MinVersion = user.MinVersion;
			licuser.Psw = user.Psw;
			licuser.ProviderId = user.ProviderId;
			// Roles are stored as one comma-joined string; for example ["Admin","cache(7)"]
			// becomes "Admin,cache(7)", which GetCacheDays later reads as 7 days.
			licuser.Roles = user.Roles == null ? null : string.Join(",", user.Roles);
			licuser.Sequence = user.Sequence;

			licuser.Sunset = user.Sunset;
			licuser.Version = user.Version;

			await Client.UpsertUser(licuser);

			return FromLicUser(licuser);
		}

		public async Task<int> DeleteUser(string id)
		{
			var deleted = await Client.DeleteUser(id);
			return deleted ? 1 : 0;
		}

		#endregion

		#region User Relationship

		public Task<User> ConnectUserChildCustomers(string userId, string[] customerIds) => throw new NotImplementedException("ConnectUserChildCustomers");

		public Task<User> DisconnectUserChildCustomer(string userId, string customerId) => throw new NotImplementedException("DisconnectUserChildCustomer");

		public Task<User> ConnectUserChildJobs(string userId, string[] jobIds) => throw new NotImplementedException("ConnectUserChildJobs");

		public Task<User> DisconnectUserChildJob(string userId, string jobId) => throw new NotImplementedException("DisconnectUserChildJob");

		#endregion

		#region Upload Async

		public async Task<int> StartJobUpload(UploadParameters parameters, IProgress<string> progress)
		{
			// Make sure we can get the mime type mapping before we go any further
			if (mimedoc == null)
			{
				using (HttpClient client = new HttpClient())
				{
					string xml = await client.GetStringAsync(_mimeurl);
					mimedoc = XDocument.Parse(xml);
				}
			}

			// Only one running upload per job id is allowed; finished uploads of the same job do
			// not block a new one.
			if (uploadList.Any(u => u.JobId == parameters.JobId && u.IsRunning))
				throw new ApplicationException($"Job Id {parameters.JobId} already has an upload running");

			LicenseKey.Job job =
				 await Client.GetJob(parameters.JobId)
				 ?? throw new ApplicationException($"Job Id {parameters.JobId} does not exist for upload");

			if (job.CustomerId == null)
				throw new ApplicationException($"Job Id {parameters.JobId} does not have a parent customer");

			LicenseKey.Customer cust =
				await Client.GetCustomer(job.CustomerId)
				?? throw new ApplicationException($"Customer Id {job.CustomerId} does not exist as a parent of job id {parameters.JobId}");

			// The customer's StorageKey is used as the storage connection string for the job's
			// blob container.
			UploadTData data = new UploadTData(job.Id, job.Name, cust.StorageKey, parameters, progress);
			// IsRunning is set before the thread starts so a second call for the same job, or a
			// cancel, sees it at once.
			uploadList.Add(data);
			data.IsRunning = true;

			// A dedicated thread runs the upload, so this method returns the upload id as soon as
			// the work is queued.
			Thread thread = new Thread(new ParameterizedThreadStart(UploadProc));
			thread.Start(data);

			return data.UploadId;
		}

		/// <summary>
		/// Declared async void as the thread entry point; any exception from the run is stored in
		/// data.Error instead of escaping.
		/// </summary>
		private async void UploadProc(object o)
		{
			UploadTData data = (UploadTData)o;
			try
			{
				await UploadRun(data);
			}
			catch (Exception e)
			{
				data.Error = e;
			}

			// All done
			data.EndTime = DateTime.UtcNow;
			// IsRunning is cleared before END is reported, so a new upload for the job is allowed
			// by the time the caller sees END.
			data.IsRunning = false;
			double etime = data.EndTime.Value.Subtract(data.StartTime).TotalSeconds;
			// END reports uploaded count, uploaded bytes, skipped count, skipped bytes and elapsed
			// seconds with one decimal, for example "END|12|40960|3|2048|15.3".
			data.Progress.Report($"END|{data.UploadCount}|{data.UploadBytes}|{data.SkipCount}|{data.SkipBytes}|{etime:F1}");
		}

		private async Task UploadRun(UploadTData data)
		{
			// Extract parameters
			DirectoryInfo[] dirs = data.Parameters.Sources.OfType<DirectoryInfo>().ToArray();
			FileInfo[] files = data.Parameters.Sources.OfType<FileInfo>().ToArray();
			// Blob names are made relative to the parent of the first folder, or to the folder of
			// the first file when there are no folders. With no sources commonRoot is null, the
			// dereference below throws and UploadProc records the exception as Error.
			DirectoryInfo commonRoot = dirs.FirstOrDefault()?.Parent ?? files.FirstOrDefault()?.Directory;
			// Example: a source folder C:\data\Job1 gives root C:\data of 7 characters, so the
			// prefix length is 8 and C:\data\Job1\a.txt becomes the blob name Job1/a.txt.
			int sourceRootPfxLen = commonRoot.FullName.Length + 1; // Include final slash

			// You're off!
			data.Progress.Report($"START|{MaxParallelUploads}|{data.JobId}|{data.JobName}|{commonRoot.FullName}");

			// Check that the target blob container exists on the storage account
			BlobContainerClient cc = new BlobContainerClient(data.StorageConnect, data.JobName);
			// The container is named after the job and created on first upload.
			await cc.CreateIfNotExistsAsync();

			// Optionally load the blob listing to skip unchanged files
			List<BlobTup> tuplist = null;
			// With NewAndChangedOnly set, the full blob listing is read page by page before
			// uploading, and each file is later compared to it by name and modified time.
			if (data.Parameters.NewAndChangedOnly)
			{
				DateTime start = DateTime.Now;

				tuplist = new List<BlobTup>();
				string cont = null;
				do
				{
					var page = cc.GetBlobsAsync()
					.AsPages(cont);

					await foreach (Azure.Page<Azure.Storage.Blobs.Models.BlobItem> item in page)
					{
						foreach (var blob in item.Values)
						{
							tuplist.Add(new(blob.Name, blob.Properties.ContentLength.Value, blob.Properties.LastModified.Value.UtcDateTime));
						}
						// The continuation token of the last page read becomes the start point of
						// the next pass; an empty or null token ends the loop.
						cont = item.ContinuationToken;
					}
				}
				while (cont?.Length > 0);

				double telap = DateTime.Now.Subtract(start).TotalSeconds;
				data.Progress.Report($"BLOBLIST|{tuplist.Count}|{telap:F2}");
				cont = null;
			}

			// Main upload
			IEnumerable<FileInfo> filelist =
				files.Concat(dirs.SelectMany(d => d.EnumerateFiles("*", SearchOption.AllDirectories)));
			// The upload's cancellation token stops the parallel loop, so CancelUpload halts
			// scheduling of further files.
			ParallelOptions popts = new ParallelOptions
			{
				CancellationToken = data.CTS.Token,
				MaxDegreeOfParallelism = Math.Min(MaxParallelUploads, Environment.ProcessorCount)
			};
			// Files from all folders are enumerated recursively and lazily, then handed to
			// UploadOneAsync for each file; the blob listing is shared read-only across all of
			// them.
			await Parallel.ForEachAsync(filelist, popts,
				async (f, ct) => await UploadOneAsync(f, data, sourceRootPfxLen, tuplist, cc));
		}

		private sealed class UploadTData
		{
			/// <summary>
			/// Counters are public fields, not properties, so parallel file tasks can update them
			/// with Interlocked through ref.
			/// </summary>
			public int UploadCount;
			public long UploadBytes;
			public int SkipCount;
			public long SkipBytes;

			/// <summary>
			/// The id comes from a new Guid's hash with the sign bit masked off, so it is never
			/// negative.
			/// </summary>
			public int UploadId { get; } = Guid.NewGuid().GetHashCode() & int.MaxValue;
			public DateTime StartTime { get; } = DateTime.UtcNow;
			public CancellationTokenSource CTS { get; } = new CancellationTokenSource();

			public UploadTData(string jobId, string jobName, string storageConnect, UploadParameters parameters, IProgress<string> progress)
			{
				JobId = jobId;
				JobName = jobName;
				StorageConnect = storageConnect;
				Parameters = parameters;
				Progress = progress;
			}

			public string JobId { get; }
			public string JobName { get; }
			public string StorageConnect { get; }
			public UploadParameters Parameters { get; }
			public IProgress<string> Progress { get; }
			public DateTime? EndTime { get; set; }
			public bool IsRunning { get; set; }
			public Exception Error { get; set; }
		}

		/// <summary>
		/// Holds the name, size and last-modified time of one blob from the listing. A default
		/// instance has a null Name, which UploadOneAsync uses to tell "not found" apart when
		/// FirstOrDefault finds no match.
		/// </summary>
		private struct BlobTup
		{
			public string Name;
			public long Bytes;
			public DateTime Modified;
			public BlobTup(string name, long bytes, DateTime modified)
			{ Name = name; Bytes = bytes; Modified = modified; }
		}

		private async Task UploadOneAsync(FileInfo f, UploadTData data, int sourceRootPfxLen, IReadOnlyList<BlobTup> tuplist, BlobContainerClient cc)
		{
			Trace.WriteLine($"[{Environment.CurrentManagedThreadId}] START {f.FullName}");

			// Each file waits a random 400 to 2399 ms before starting: the masked hash is
			// non-negative, the remainder by 2000 gives 0 to 1999, and 400 is added.
			int ms = (Guid.NewGuid().GetHashCode() & int.MaxValue) % 2000 + 400;
			await Task.Delay(ms);

			string fixname = NameAdjust(f.FullName);
			// Example: with prefix length 8, C:\data\Job1\CaseData\File.DAT is first lowered to
			// C:\data\Job1\CaseData\file.dat, then becomes Job1/CaseData/file.dat.
			string blobname = fixname.Substring(sourceRootPfxLen).Replace(Path.DirectorySeparatorChar, '/');

			// Skip upload if present in blob listing and modified >= file
			if (tuplist != null)
			{
				// The listing is searched linearly for each file, so the cost grows with files
				// times blobs.
				BlobTup tup = tuplist.FirstOrDefault(t => t.Name == blobname);
				if (tup.Name != null)
				{
					// A file whose last write is not later than the blob's modified time is
					// skipped; its size still counts in SkipBytes.
					if (f.LastWriteTimeUtc <= tup.Modified)
					{
						Interlocked.Increment(ref data.SkipCount);
						Interlocked.Add(ref data.SkipBytes, f.Length);
						data.Progress.Report($"SKIP|{blobname}|{f.Length}|{f.LastWriteTimeUtc:s}|{tup.Modified:s}");
						return;
					}
				}
			}

			// Upload that sucka'!
			using (FileStream reader = new FileStream(f.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				data.Progress.Report($"UPLOAD|{blobname}|{f.Length}");
				// The extension, which includes its leading dot, is compared case-insensitively
				// against every ext element under type elements, and the mime type is taken from
				// the matching element's parent name attribute.
				XElement extelem = mimedoc.Root.Elements("type").SelectMany(e => e.Elements("ext"))
					.FirstOrDefault(e => string.Compare((string)e, f.Extension, StringComparison.OrdinalIgnoreCase) == 0);
				string mimetype = (string)extelem?.Parent.Attribute("name");

				// If we didn't get a mime type from the extension lookup
				// then use content checks to guess a type data/text
				if (mimetype == null)
				{
					// Without an extension match, the first up to 256 bytes are read to guess
					// between plain text and binary.
					byte[] readbuff = new byte[TasteLength];
					int len = reader.Read(readbuff, 0, readbuff.Length);

					// A byte-order mark at the start, of the three kinds the flag names refer to,
					// marks the file as text without further checks.
					bool isBigend = len >= 2 && readbuff[0] == 0xFE && readbuff[1] == 0xFF;
					bool isLitlend = len >= 2 && readbuff[0] == 0xFF && readbuff[1] == 0xFE;
					bool isUtf8 = len >= 3 && readbuff[0] == 0xEF && readbuff[1] == 0xBB && readbuff[2] == 0xBF;

					if (isBigend | isLitlend | isUtf8)
					{
						mimetype = MimeText;
					}
					else
					{
						try
						{
							char[] cbuff = new char[TasteLength];
							int ccount;
							// The decoder is one field shared by all parallel file tasks, so it is
							// locked; flush true resets its state for the next caller.
							lock (utf8dec) ccount = utf8dec.GetChars(readbuff, 0, len, cbuff, 0, true);
							// Any decoded control character other than tab, line feed or carriage
							// return marks the file as binary. For example, a NUL byte near the
							// start gives application/octet-stream.
							bool badchars = cbuff.Take(ccount).Any(c => NonTextChars.Contains(c));
							mimetype = badchars ? MimeBinary : MimeText;
						}
						catch (DecoderFallbackException)
						{
							mimetype = MimeBinary;
						}
					}

					// The stream is rewound after sniffing so the upload sends the file from its
					// first byte.
					reader.Position = 0;
				}

				Azure.Storage.Blobs.Models.BlobUploadOptions upopts = new Azure.Storage.Blobs.Models.BlobUploadOptions
				{
					Conditions = null,
					HttpHeaders = new Azure.Storage.Blobs.Models.BlobHttpHeaders { ContentType = mimetype }
				};

				Azure.Storage.Blobs.BlobClient bc = cc.GetBlobClient(blobname);
				// The upload uses the upload's cancellation token, so CancelUpload also stops
				// files already in transfer.
				await bc.UploadAsync(reader, upopts, data.CTS.Token);

				// Counters are changed with Interlocked because several files finish at the same
				// time.
				Interlocked.Increment(ref data.UploadCount);
				Interlocked.Add(ref data.UploadBytes, reader.Length);
				Trace.WriteLine($"[{Environment.CurrentManagedThreadId}] END");
			}
		}

		#region upload helper fields

		/// <summary>
		/// Used only inside the lock in UploadOneAsync.
		/// </summary>
		private readonly Decoder utf8dec = Encoding.UTF8.GetDecoder();

		/// <summary>
		/// Holds the 29 characters from 0 to 31 excluding 9, 10 and 13.
		/// </summary>
		private readonly char[] NonTextChars = Enumerable.Range(0, 0x20)
			.Except(new[] { 9, 10, 13 }) // Tab, Linefeed, Carriage-return
			.Select(e => (char)e).ToArray();

		#endregion

		/// <summary>
		/// Fix physical directory and filenames to fit blob conventions
		/// </summary>
		private static string NameAdjust(string fullname)
		{
			// The two folder markers are turned into the platform separator and matched
			// case-insensitively anywhere in the path; on a match only the file name is
			// lower-cased and the folder part stays as is.
			if (LowerDirs.Any(d => Regex.IsMatch(fullname, Regex.Escape(d.Replace('\\', Path.DirectorySeparatorChar)), RegexOptions.IgnoreCase)))
			{
				var filename = Path.GetFileName(fullname).ToLowerInvariant();
				var dir = Path.GetDirectoryName(fullname);
				return Path.Combine(dir, filename);
			}
			else return fullname;
		}

		private static readonly string[] LowerDirs = { @"\CaseData\", @"\Specs\" };

		/// <summary>
		/// Only a running upload with the given id can be cancelled; an unknown or finished id
		/// returns false. After cancelling, UploadProc still sends END with the counts reached so
		/// far.
		/// </summary>
		public bool CancelUpload(int uploadId)
		{
			UploadTData data = uploadList.FirstOrDefault(x => x.UploadId == uploadId && x.IsRunning);
			if (data == null)
				return false;
			else
			{
				data.CTS.Cancel();
				return true;
			}
		}

		#endregion

		#region Comparison

		/// <summary>
		/// Compare customer/job database with the actual containers on all accounts
		/// </summary>
		public async Task<XElement> RunComparison()
		{
			// Only customers whose data location is UPLOAD take part, along with the jobs whose
			// CustomerId points to one of them.
			var custs = (await Client.ListCustomer()).Where(c => c.DataLocation == LicenseKey.DataLocationType.UPLOAD).ToArray();
			var jobs = (await Client.ListJob()).Where(c => custs.Any(cust => c.CustomerId == cust.Id)).ToArray();

			XElement comp = new XElement("Comparison");

			foreach (var cust in custs)
			{
				XElement elemcust = new XElement("Customer",
					new XAttribute("Id", cust.Id),
					new XAttribute("Name", cust.Name)
				);
				comp.Add(elemcust);

				// A customer without a storage connection string gets an Error element of type
				// NoConnect and no Job elements.
				if (cust.StorageKey == null)
				{
					elemcust.Add(new XElement("Error",
						new XAttribute("Type", "NoConnect"), "No connection string"));
					continue;
				}

				List<Azure.Storage.Blobs.Models.BlobContainerItem> containers = new List<Azure.Storage.Blobs.Models.BlobContainerItem>();

				try
				{
					BlobServiceClient bsc = new BlobServiceClient(cust.StorageKey);

					string cont = null;
					do
					{
						var page = bsc.GetBlobContainersAsync()
							.AsPages(cont);
						await foreach (var block in page)
						{
							foreach (var item in block.Values)
								containers.Add(item);
						}
					}
					while (cont?.Length > 0);
				}
				catch (Exception e)
				{
					// A failed container listing is reduced to the exception type name and the
					// first line of its message, and the comparison moves on to the next customer.
					var firstLine = e.Message.Split("\r\n".ToCharArray()).First();
					elemcust.Add(new XElement("Error", new XAttribute("Type", e.GetType().Name), firstLine));
					continue;
				}

				// Containers where they are in customer
				var contups = containers.Where(c => jobs.Any(j => j.CustomerId == cust.Id && j.Name == c.Name))
					.Select(c => new { Con = c, JobId = jobs.FirstOrDefault(j => j.Name == c.Name)?.Id }).ToArray();
				// Upload containers where they are not in customer
				var conextra = containers.Where(c => !jobs.Any(j => j.CustomerId == cust.Id && j.Name == c.Name)).ToArray();
				// Jobs where they are not in upload containers
				var jobextra = jobs.Where(j => j.CustomerId == cust.Id && !contups.Any(t => t.Con.Name == j.Name)).ToArray();

				// State 0 is a container with a matching job, 1 a container with no job of this
				// customer, 2 a job of this customer with no container; all three sets are merged
				// and sorted by Name.
				var elemcontups = contups.Select(m => new XElement("Job",
					new XAttribute("Name", m.Con.Name),
					new XAttribute("State", 0)
				));
				var elemconext = conextra.Select(c => new XElement("Job",
					new XAttribute("Name", c.Name),
					new XAttribute("State", 1)
				));
				var elemjobext = jobextra.Select(j => new XElement("Job",
					new XAttribute("Id", j.Id),
					new XAttribute("Name", j.Name),
					new XAttribute("State", 2)
				));
				var sum = elemcontups.Concat(elemconext).Concat(elemjobext).OrderBy(e => (string)e.Attribute("Name"));
				elemcust.Add(sum);
			}

			return comp;
		}

		#endregion

		/// <summary>
		/// Note: caller must use await foreach
		/// </summary>
		public async IAsyncEnumerable<BlobData> ListJobBlobs(string customerName, string jobName)
		{
			var custs = await Client.GetCustomerByName(customerName);
			// A customer name that matches several records throws with the list of their ids,
			// instead of picking one.
			if (custs.Length > 1)
			{
				string ids = string.Join(",", custs.Select(c => c.Id));
				throw new Exception("There are multiple customers with the same name Ids [" + ids + "]");
			}

			// When no customer matches, or it has no storage key, or the job's container does not
			// exist, the sequence ends empty without error.
			string conn = custs.FirstOrDefault()?.StorageKey;
			if (conn != null)
			{
				var bsc = new BlobServiceClient(conn);
				var cont = bsc.GetBlobContainerClient(jobName);
				if (await cont.ExistsAsync())
				{
					string contoken = null;
					do
					{
						var page = cont.GetBlobsAsync()
							.AsPages(contoken);

						await foreach (Azure.Page<Azure.Storage.Blobs.Models.BlobItem> item in page)
						{
							foreach (var blob in item.Values)
							{
								// Creation and modification times are passed on as UTC or null;
								// the content length is read with Value and so must be present.
								yield return new BlobData
								(
									blob.Name,
									blob.Properties.ContentLength.Value,
									blob.Properties.CreatedOn?.UtcDateTime,
									blob.Properties.LastModified?.UtcDateTime,
									blob.Properties.ContentType
								);
							}

							// The token from the last page read is where the next pass starts; an
							// empty or null token ends the listing.
							contoken = item.ContinuationToken;
						}
					}
					while (contoken?.Length > 0);
				}
			}
		}

		#region LicensingClient helpers

		private string LicAgent
		{
			get
			{
				Assembly me = this.GetType().Assembly;
				AssemblyName mn = me.GetName();
				var prodAttr = me.GetCustomAttribute<AssemblyProductAttribute>();
				return $"{prodAttr.Product}/{mn.Version.Major}.{mn.Version.Minor}";
			}
		}

		/// <summary>
		/// The service client is built on first use from the agent string, API key, base address
		/// and timeout, then reused until Dispose clears it.
		/// </summary>
		private LicenseKey.LicensingClient Client
		{ get { return _client ??= new LicenseKey.LicensingClient(LicAgent, _apikey, _licbase, this._timeout); } }

		#endregion LicensingClient helpers

		#region Caching Algorithm

		private static readonly JsonSerializerOptions JsonOpts = new JsonSerializerOptions { WriteIndented = true };
		/// <summary>
		/// One lock for all instances guards cache file existence checks, deletes and writes within
		/// this process.
		/// </summary>
		private static readonly object CacheLock = new object();

		private static DirectoryInfo CacheDir
		{
			get
			{
				if (_cachedir == null)
				{
					// The cache folder sits under the machine-wide application data folder, so the
					// cache is shared by all users of the machine; it is created if missing.
					string cdn = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
					string ddir = Path.Combine(cdn, "CalsaTro Software");

					if (!Directory.Exists(ddir))
					{
						Directory.CreateDirectory(ddir);
					}

					_cachedir = new DirectoryInfo(ddir);
				}
				return _cachedir;
			}
		}

		private static FileInfo GetCacheFilename(string key)
		{
			// The key is put straight into the file name, so each user id or the free key maps to
			// its own file, for example "carbon-licence-cache-free-v5.json".
			var filename = Path.Combine(CacheDir.FullName, "carbon-licence-cache-" + key + "-v5.json");
			return new FileInfo(filename);
		}

		private static bool CacheFileExists(string key)
		{
			lock (CacheLock)
			{
				// Any failure while checking is traced and counted as "no file".
				try
				{
					FileInfo f = GetCacheFilename(key);
					return f.Exists;
				}
				catch (Exception x)
				{
					Trace.WriteLine(x.ToString());
					return false;
				}
			}
		}
		private static bool CacheFileDelete(string key)
		{
			lock (CacheLock)
			{
				// Returns true only when a file existed and was deleted; a failed delete is traced
				// and returns false.
				FileInfo finfo = GetCacheFilename(key);
				if (finfo.Exists)
				{
					try
					{
						finfo.Delete();
						return true;
					}
					catch (Exception x)
					{
						Trace.WriteLine(x.ToString());
					}
				}
				return false;
			}
		}

		private static LicenseKey.AuthenticateResponse TryLoadUserCacheFile(string key, string password)
		{
			FileInfo finfo = GetCacheFilename(key);
			if (finfo.Exists)
			{
				try
				{
					string jsonfull = File.ReadAllText(finfo.FullName);
					CacheWrap cwfull = System.Text.Json.JsonSerializer.Deserialize<CacheWrap>(jsonfull);

					// A password that does not match leaves the file in place and returns null, so
					// the caller falls back to the service.
					if (!CachePasswordMatches(cwfull.Password, password))
					{
						return null;
					}

					// An entry whose MAC session or product key no longer validates is deleted.
					if (!LicenseKey.LicensingClient.IsMacSessionValid(cwfull.Response.Mac) || !LicenseKey.LicensingClient.IsProductKeyValid(cwfull.Response.ProductKey))
					{
						finfo.Delete();
						return null;
					}

					int cachedays = GetCacheDays(cwfull.Response);
					// Age is measured from the response's GeneratedUtc. Example: generated 10 days
					// ago with 30 cache days is returned; at 30 days or more the file is deleted.
					double age = DateTime.UtcNow.Subtract(cwfull.Response.GeneratedUtc).TotalDays;
					if (age < cachedays)
					{
						return cwfull.Response;
					}
					else
					{
						finfo.Delete();
					}
				}
				catch (Exception x)
				{
					Trace.WriteLine("Ignore Key '" + key + "' cache licence read failure: " + x.Message);
				}
			}
			return null;
		}

		private static int GetCacheDays(LicenseKey.AuthenticateResponse resp)
		{
			// Any role text containing NOCACHE in any case turns caching off, and this check comes
			// before the days pattern.
			if (resp.Roles?.ToUpperInvariant().Contains("NOCACHE") == true)
				return 0;

			// A role such as "cache(7)" in any case gives 7 days; only 1 to 3 digits match, so
			// "cache(1234)" falls through to the 30-day default, as do null roles.
			var match = Regex.Match(resp.Roles ?? "", @"cache\((\d{1,3})\)", RegexOptions.IgnoreCase);
			if (match.Success)
			{
				int days = Int32.Parse(match.Groups[1].Value);
				return days;
			}

			return 30;
		}

		private static void WriteCache(string userId, LicenseKey.AuthenticateResponse authresp, string password)
		{
			// A new random 16-byte salt is drawn on each write, so the same password gives a
			// different stored value every time.
			CacheWrap cw = new() { Password = HashCachePassword(password, RandomNumberGenerator.GetBytes(16)), Response = authresp };
			string json = System.Text.Json.JsonSerializer.Serialize(cw, JsonOpts);
			lock (CacheLock)
			{
				FileInfo f = GetCacheFilename(userId);
				File.WriteAllText(f.FullName, json);
			}
		}

		private static string HashCachePassword(string password, byte[] salt)
		{
			// PBKDF2 with SHA-256, 100000 iterations and a 32-byte result; a null password is
			// hashed as empty text. The stored form is base64 salt, a colon, then base64 hash.
			byte[] hash = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password ?? string.Empty), salt, 100000, HashAlgorithmName.SHA256, 32);
			return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
		}

		private static bool CachePasswordMatches(string stored, string password)
		{
			// A null value or one without a colon never matches.
			int sep = stored?.IndexOf(':') ?? -1;
			if (sep < 0)
				return false;
			byte[] salt = Convert.FromBase64String(stored.Substring(0, sep));
			byte[] expected = Convert.FromBase64String(stored.Substring(sep + 1));
			// The check rederives with the stored salt and the stored hash length, then compares
			// in fixed time.
			byte[] actual = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password ?? string.Empty), salt, 100000, HashAlgorithmName.SHA256, expected.Length);
			return CryptographicOperations.FixedTimeEquals(actual, expected);
		}

		/// <summary>
		/// This is the JSON shape of one cache file: the salted password hash next to the full
		/// service response.
		/// </summary>
		private sealed class CacheWrap
		{
			public string Password { get; set; }
			public LicenseKey.AuthenticateResponse Response { get; set; }
		}

		#endregion Caching Algorithm

		#region mapper helpers

		private static Customer FromLicCustomer(LicenseKey.Customer liccust)
		{
			return new Customer
			{
				Id = liccust.Id,
				Name = liccust.Name,
				DisplayName = liccust.DisplayName,
				CloudCustomerNames = liccust.CloudCustomerNames ?? Array.Empty<string>(),
				Comment = liccust.Comment,
				Corporation = liccust.Corporation,
				Created = liccust.Created,
				Credits = liccust.Credits,
				Inactive = liccust.Inactive,
				Info = liccust.Info,
				Logo = liccust.Logo,
				Psw = liccust.Psw,
				Sequence = liccust.Sequence,
				SignInLogo = liccust.SignInLogo,
				SignInNote = liccust.SignInNote,
				Spent = liccust.Spent,
				StorageKey = liccust.StorageKey,
				Sunset = liccust.Sunset,
				DataLocation = (DataLocationType?)liccust.DataLocation,

				Jobs = Array.Empty<Job>(),
				Users = Array.Empty<User>(),
			};
		}

		private static Job FromLicJob(LicenseKey.Job job)
		{
			return new Job
			{
				Id = job.Id,
				Name = job.Name,
				DisplayName = job.DisplayName,
				Cases = job.Cases,
				Created = job.Created,
				Customer = null,
				CustomerId = job.CustomerId,
				DashboardsFirst = job.DashboardsFirst,
				Description = job.Description,
				Inactive = job.Inactive,
				Info = job.Info,
				IsMobile = job.IsMobile,
				Logo = job.Logo,
				LastUpdate = job.LastUpdate,
				Sequence = job.Sequence,
				Url = job.Url,
				VartreeNames = job.VartreeNames ?? Array.Empty<string>(),

				Users = Array.Empty<User>()
			};
		}

		private static User FromLicUser(LicenseKey.User user)
		{
			return new User
			{
				Id = user.Id,
				Name = user.Name,
				Email = user.Email,
				CloudCustomerNames = user.CloudCustomerNames ?? Array.Empty<string>(),
				JobNames = user.JobNames ?? Array.Empty<string>(),
				VartreeNames = user.VartreeNames ?? Array.Empty<string>(),
				DashboardNames = user.DashboardNames ?? Array.Empty<string>(),
				Roles = user.Roles == null ? Array.Empty<string>() : user.Roles.Split(";, ".ToCharArray()),
				Comment = user.Comment,
				Created = user.Created,
				DataLocation = (DataLocationType?)user.DataLocation,
				EntityId = user.EntityId,
				Filter = user.Filter,
				IsDisabled = user.IsDisabled,
				LastLogin = user.LastLogin,
				LoginCount = user.LoginCount,
				LoginMacs = user.LoginMacs,
				LoginMax = user.LoginMax,
				MaxJobs = user.MaxJobs,
				MinVersion = user.MinVersion,
				Psw = user.Psw,
				PassHash = user.PassHash == null ? null : Convert.FromBase64String(user.PassHash),
				ProviderId = user.ProviderId,
				Sequence = user.Sequence,
				Uid = user.Uid ?? Guid.Empty,
				Sunset = user.Sunset,
				Version = user.Version,

				Customers = Array.Empty<Customer>(),
				Jobs = Array.Empty<Job>()
			};
		}

		private static LicenceFull AuthRespToLicence(LicenseKey.AuthenticateResponse authresp)
		{
			LicenceFull cc = new()
			{
				CloudCustomerNames = authresp.CloudCustomerNames,
				CloudJobNames = authresp.CloudJobNames,
				Created = authresp.Created,
			};

			// Each customer in the response is mapped with its parent agency and jobs;
			// ParentAgency and Jobs are read without null checks.
			cc.Customers = authresp.Customers.Select(c =>
				new LicenceCustomer
				{
					Id = c.Id,
					Name = c.Name,
					DisplayName = c.DisplayName,
					AgencyId = c.AgencyId,
					Info = c.Info,
					Logo = c.Logo,
					Url = c.Info,
					SignInLogo = c.SignInLogo,
					SignInNote = c.SignInNote,
					Sequence = c.Sequence,
					Comment = c.Comment,
					StorageKey = c.StorageKey,
					ParentAgency = new LicenceAgency
					{
						Id = c.ParentAgency.Id,
						Name = c.ParentAgency.Name
					},
					Jobs = c.Jobs.Select(j =>
						new LicenceJob
						{
							Id = j.Id,
							Name = j.Name,
							DisplayName = j.DisplayName,
							VartreeNames = j.VartreeNames,
							Description = j.Description,
							Info = j.Info,
							Logo = j.Logo,
							Url = j.Url,
							Sequence = j.Sequence
						}).ToArray()
				}
			).ToArray();

			cc.DataLocation = authresp.DataLocation.ToString();
			// Days left are the sunset minus today's local date. For example, a sunset 10 days
			// ahead gives 10, today gives 0, and no sunset gives null.
			cc.DaysRemaining = (int?)authresp.Sunset?.Subtract(DateTime.Now.Date).TotalDays;
			cc.Email = authresp.Email;
			cc.Comment = authresp.Comment;
			cc.EntityId = authresp.EntityId;
			cc.EntityLogo = authresp.EntityLogo;
			cc.Sunset = authresp.Sunset;
			cc.EntityName = authresp.EntityName;
			cc.EntityType = authresp.EntityType.ToString();
			cc.Filter = authresp.Filter;
			cc.Sequence = authresp.Sequence;

			cc.LoginMacs = authresp.LoginMacs;
			cc.LoginCount = authresp.LoginCount;
			cc.LoginMax = authresp.LoginMax;
			cc.LastLogin = authresp.LastLogin;
			cc.Recovered = authresp.Recovered;

			cc.Version = authresp.Version;
			cc.MinVersion = authresp.MinVersion;

			cc.Id = authresp.Id;
			cc.Name = authresp.UserName;
			// Licence roles are split on commas only, unlike the user mapper above.
			cc.Roles = authresp.Roles?.Split(',') ?? Array.Empty<string>();
			cc.VartreeNames = authresp.VartreeNames;
			cc.DashboardNames = authresp.DashboardNames;

			// Guest jobs keep only the job name and the variable.
			cc.GuestJobs = authresp.GuestJobs.Select(x => new GuestJob() { JobName = x.JobName, Variable = x.Variable }).ToArray();
			cc.ProductKey = authresp.ProductKey;

			return cc;
		}

		#endregion mapper helpers
	}
}
