/*
 * Wraps one HttpClient that carries the base address, timeout, User-Agent and ApiKey headers, and
 * maps each public call to a relative path. Every call goes through Get, GetOne, Post, Put or
 * Delete, which share the Web JSON options. A status that is not a success code throws
 * HttpRequestException, except that GetOne turns 404 into null. The sign-in calls send the MAC
 * address worked out once when the type loads. After Dispose the HttpClient is released, so the
 * instance must not be used again.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Threading.Tasks;

namespace RALRIRO.Licensing.Stdlib
{
	/// <summary>
	/// Client of the licensing web service: sign-in, account, and the customer, job and user
	/// records. Bodies are JSON; the API key goes in the ApiKey request header.
	/// </summary>
	public sealed class LicensingClient : IDisposable
	{
		/// <summary>
		/// Web defaults write camelCase names and read names case-insensitively, so C# property
		/// names match the service's JSON without attributes.
		/// </summary>
		private static readonly JsonSerializerOptions JsonOpts = new JsonSerializerOptions(JsonSerializerDefaults.Web);

		/// <summary>
		/// This machine's MAC address, the one the sign-in calls send.
		/// </summary>
		private static readonly string MacAddress = NetworkInterface.GetAllNetworkInterfaces()
			.Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
			.OrderBy(n => n.OperationalStatus == OperationalStatus.Up ? 0 : 1)
			.Select(n => n.GetPhysicalAddress().ToString())
			.FirstOrDefault(a => a.Length > 0 && a.Any(c => c != '0'));

		/// <summary>
		/// One HttpClient is made per instance and reused by every call; only Dispose releases it.
		/// </summary>
		private readonly HttpClient _http;

		/// <summary>
		/// A null baseAddress throws at EndsWith. HttpClient rejects a timeoutSeconds of zero or
		/// below.
		/// </summary>
		public LicensingClient(string agent, string apiKey, string baseAddress, int timeoutSeconds)
		{
			_http = new HttpClient
			{
				BaseAddress = new Uri(baseAddress.EndsWith("/") ? baseAddress : baseAddress + "/"),
				Timeout = TimeSpan.FromSeconds(timeoutSeconds)
			};
			// The header is added without validation, so the agent text is sent as given and is
			// not parsed into product tokens.
			_http.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", agent);
			_http.DefaultRequestHeaders.TryAddWithoutValidation("ApiKey", apiKey);
		}

		public void Dispose() => _http.Dispose();

		/// <summary>
		/// True when mac is this machine's MAC address.
		/// </summary>
		public static bool IsMacSessionValid(string mac) => mac != null && mac == MacAddress;

		/// <summary>
		/// Nothing here can check a product key, so none is accepted and a cached licence always
		/// goes back to the service.
		/// </summary>
		public static bool IsProductKeyValid(string productKey) => false;

		#region Sign-in and account

		/// <summary>
		/// The response comes back as-is, so the caller must check Result. Only NameAuthenticate
		/// throws on failure.
		/// </summary>
		public Task<AuthenticateResponse> BorrowIdAuthenticate(string id, string password)
			=> Post<AuthenticateResponse>("auth/borrow-id", new BorrowIdAuthenticateRequest(id, password, MacAddress));

		/// <summary>
		/// Throws with the service's message on any result but Success.
		/// </summary>
		public async Task<AuthenticateResponse> NameAuthenticate(string name, string password)
		{
			var resp = await Post<AuthenticateResponse>("auth/name", new NameAuthenticateRequest(name, password, MacAddress));
			// A service refusal arrives as a successful HTTP reply, so Read does not throw for it.
			// This check turns it into an ApplicationException.
			if (resp.Result != LicensingResult.Success)
				throw new ApplicationException($"Name '{name}' authentication failed ({resp.Result}): {resp.ErrorMessage}");
			return resp;
		}

		/// <summary>
		/// Like the other sign-in calls, this sends MacAddress and leaves checking Result to the
		/// caller.
		/// </summary>
		public Task<AuthenticateResponse> FreeLicence(string clientIdentifier)
			=> Post<AuthenticateResponse>("auth/free", new FreeLicenceRequest(clientIdentifier, MacAddress));

		public Task<AuthenticateResponse> ReturnId(string id)
			=> Post<AuthenticateResponse>("auth/return-id", new ReturnIdRequest(id, MacAddress));

		/// <summary>
		/// The request object is posted as given, and its ErrorResponse is returned without being
		/// checked.
		/// </summary>
		public Task<ErrorResponse> ChangePassword(ChangePasswordRequest request) => Post<ErrorResponse>("account/password", request);

		public Task<ErrorResponse> UpdateAccount(UpdateAccountRequest request) => Post<ErrorResponse>("account/update", request);

		#endregion

		#region Records

		/// <summary>
		/// Get throws on any status that is not a success code, 404 included. Only the
		/// single-record reads below map 404 to null.
		/// </summary>
		public Task<OrganisationNode[]> GetOrganisationTree() => Get<OrganisationNode[]>("organisation");

		public Task<Customer[]> ListCustomer() => Get<Customer[]>("customers");

		public Task<Job[]> ListJob() => Get<Job[]>("jobs");

		public Task<User[]> ListUser() => Get<User[]>("users");

		/// <summary>
		/// Returns null for an unknown id. Any other status that is not a success code throws.
		/// </summary>
		public Task<Customer> GetCustomer(string id) => GetOne<Customer>("customers/" + Esc(id));

		public Task<Job> GetJob(string id) => GetOne<Job>("jobs/" + Esc(id));

		public Task<User> GetUser(string id) => GetOne<User>("users/" + Esc(id));

		/// <summary>
		/// The ids go in a POST body rather than the path, so any number of them can be sent.
		/// </summary>
		public Task<User[]> GetMultiUser(string[] ids) => Post<User[]>("users/multi", new MultiGetRequest(ids));

		/// <summary>
		/// The name is escaped, so "A/B" becomes "A%2FB" and stays one path segment.
		/// </summary>
		public Task<Customer[]> GetCustomerByName(string name) => Get<Customer[]>("customers/by-name/" + Esc(name));

		public Task<Job[]> GetJobsByCustomerId(string customerId) => Get<Job[]>($"customers/{Esc(customerId)}/jobs");

		public Task<User[]> GetUsersByCustomerId(string customerId) => Get<User[]>($"customers/{Esc(customerId)}/users");

		public Task<User[]> GetUsersByJobId(string jobId) => Get<User[]>($"jobs/{Esc(jobId)}/users");

		public Task<Job[]> GetJobsByUserId(string userId) => Get<Job[]>($"users/{Esc(userId)}/jobs");

		public Task<Customer[]> GetCustomersByUserId(string userId) => Get<Customer[]>($"users/{Esc(userId)}/customers");

		/// <summary>
		/// PUT creates or replaces the record, and the reply's Item holds the record as stored.
		/// </summary>
		public Task<UpsertResult<Customer>> UpsertCustomer(Customer customer) => Put<UpsertResult<Customer>>("customers", customer);

		public Task<UpsertResult<Job>> UpsertJob(Job job) => Put<UpsertResult<Job>>("jobs", job);

		public Task<UpsertResult<User>> UpsertUser(User user) => Put<UpsertResult<User>>("users", user);

		/// <summary>
		/// The service answers a JSON boolean, which Delete reads and returns.
		/// </summary>
		public Task<bool> DeleteCustomer(string id) => Delete("customers/" + Esc(id));

		public Task<bool> DeleteJob(string id) => Delete("jobs/" + Esc(id));

		public Task<bool> DeleteUser(string id) => Delete("users/" + Esc(id));

		/// <summary>
		/// The POST has no body, and only the status is checked; the reply body is not read.
		/// </summary>
		public async Task ConnectJobUser(string jobId, string userId)
		{
			using var resp = await _http.PostAsync($"jobs/{Esc(jobId)}/users/{Esc(userId)}", null);
			resp.EnsureSuccessStatusCode();
		}

		public async Task DisconnectJobUser(string jobId, string userId)
		{
			using var resp = await _http.DeleteAsync($"jobs/{Esc(jobId)}/users/{Esc(userId)}");
			resp.EnsureSuccessStatusCode();
		}

		#endregion

		#region HTTP helpers

		/// <summary>
		/// Null becomes "", so a null id asks for the collection path itself, for example
		/// "customers/". "a b/c" becomes "a%20b%2Fc".
		/// </summary>
		private static string Esc(string value) => Uri.EscapeDataString(value ?? "");

		private Task<T> Get<T>(string path) => _http.GetFromJsonAsync<T>(path, JsonOpts);

		/// <summary>
		/// Null when the service does not know the id.
		/// </summary>
		private async Task<T> GetOne<T>(string path) where T : class
		{
			// The response is disposed when the method ends, which is after Read has finished
			// reading its body.
			using var resp = await _http.GetAsync(path);
			// Only 404 means absent. Every other status goes through Read's success check.
			if (resp.StatusCode == HttpStatusCode.NotFound)
				return null;
			return await Read<T>(resp);
		}

		private async Task<T> Post<T>(string path, object body)
		{
			// The body is declared as object, so System.Text.Json writes the properties of its
			// runtime type.
			using var resp = await _http.PostAsJsonAsync(path, body, JsonOpts);
			return await Read<T>(resp);
		}

		private async Task<T> Put<T>(string path, object body)
		{
			using var resp = await _http.PutAsJsonAsync(path, body, JsonOpts);
			return await Read<T>(resp);
		}

		private async Task<bool> Delete(string path)
		{
			// A successful delete must carry a JSON true or false body, or reading it fails.
			using var resp = await _http.DeleteAsync(path);
			return await Read<bool>(resp);
		}

		private static async Task<T> Read<T>(HttpResponseMessage resp)
		{
			// Throws before the body is read, so an error page is never parsed as T.
			resp.EnsureSuccessStatusCode();
			return await resp.Content.ReadFromJsonAsync<T>(JsonOpts);
		}

		#endregion
	}
}
