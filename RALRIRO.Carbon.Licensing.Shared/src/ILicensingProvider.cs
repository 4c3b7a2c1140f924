using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using RALRIRO.Carbon.Licensing.Shared.Entities;

namespace RALRIRO.Carbon.Licensing.Shared
{
	/// <summary>
	/// What a host program calls on a licensing provider plug-in: sign-in and account calls, the
	/// customer, job and user records and their relationships, and job uploads to blob storage.
	/// </summary>
	public interface ILicensingProvider
	{
		string Name { get; }

		string Description { get; }

		Task<LicenceFull> LoginId(string userId, string password, bool skipCache = false);

		Task<LicenceFull> LoginName(string userName, string password, bool skipCache = false);

		Task<LicenceFull> GetFreeLicence(string clientIdentifier = null, bool skipCache = false);

		Task<int> LogoutId(string userId);

		Task<int> ReturnId(string userId);

		Task<int> ChangePassword(string userId, string oldPassword, string newPassword);

		Task<int> UpdateAccount(string userId, string userName, string comment, string email);

		Task<NavData> GetNavigationData();

		Task<ReportItem[]> GetDatabaseReport();

		Task<Customer> ReadCustomer(string customerId);

		Task<Customer[]> ListCustomers();

		Task<Customer> UpdateCustomer(Customer customer);

		Task<string[]> ValidateCustomer(string customerId);

		Task<int> DeleteCustomer(string id);

		Task<Customer> ConnectCustomerChildJobs(string customerId, string[] jobIds);

		Task<Customer> DisconnectCustomerChildJob(string customerId, string jobId);

		Task<Customer> ConnectCustomerChildUsers(string customerId, string[] userIds);

		Task<Customer> DisconnectCustomerChildUser(string customerId, string userId);

		Task<Job> ReadJob(string jobId);

		Task<Job[]> ListJobs();

		Task<Job> UpdateJob(Job job);

		Task<int> DeleteJob(string id);

		Task<Job> ConnectJobChildUsers(string jobId, string[] userIds);

		Task<Job> DisconnectJobChildUser(string jobId, string userId);

		Task<string[]> ValidateJob(string jobId);

		Task<User> ReadUser(string userId);

		Task<User[]> ListUsers();

		Task<User> UpdateUser(User user);

		Task<int> DeleteUser(string id);

		Task<User> ConnectUserChildCustomers(string userId, string[] customerIds);

		Task<User> DisconnectUserChildCustomer(string userId, string customerId);

		Task<User> ConnectUserChildJobs(string userId, string[] jobIds);

		Task<User> DisconnectUserChildJob(string userId, string jobId);

		/// <summary>
		/// Starts an upload of the parameters' sources to the job's blob container and answers its
		/// upload id; progress lines are reported until END.
		/// </summary>
		Task<int> StartJobUpload(UploadParameters parameters, IProgress<string> progress);

		bool CancelUpload(int uploadId);

		Task<XElement> RunComparison();

		IAsyncEnumerable<BlobData> ListJobBlobs(string customerName, string jobName);
	}
}
