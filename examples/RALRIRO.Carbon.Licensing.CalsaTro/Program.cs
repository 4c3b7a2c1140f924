using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RALRIRO.Carbon.Licensing.Shared;
using RALRIRO.Carbon.Licensing.Shared.Entities;
using RALRIRO.Carbon.Shared;
using LicensingUtility = RALRIRO.Licensing.Stdlib.LicensingUtility;

namespace RALRIRO.Carbon.Licensing.CalsaTro.Example
{
	/// <summary>
	/// Does a host program's part: creates the provider from its settings, makes a customer, a job
	/// and a user and links them, prints the navigation data and the report, then tries to sign in.
	/// Given a folder and a mime list address, it goes on to upload the folder for the job, lists
	/// the job's blobs and prints the comparison.
	/// Usage: &lt;service address&gt; &lt;api key&gt; [&lt;folder&gt; &lt;mime list address&gt;]
	/// </summary>
	internal static class Program
	{
		private static async Task<int> Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.WriteLine("Usage: <service address> <api key> [<folder> <mime list address>]");
				return 1;
			}
			using var disposable = new CalsaTroLicensingProvider(licensingBaseAddress: args[0], apikey: args[1], mimeUrl: args.ElementAtOrDefault(3));
			ILicensingProvider provider = disposable;
			Console.WriteLine(provider.Description);

			var stamp = DateTime.UtcNow.ToString("HHmmss");
			var customer = await provider.UpdateCustomer(new Customer { Name = "example" + stamp, DisplayName = "Example customer", DataLocation = DataLocationType.UPLOAD });
			var job = await provider.UpdateJob(new Job { Name = LicensingUtility.MakeContainerName("Example Job " + stamp), CustomerId = customer.Id });
			var user = await provider.UpdateUser(new User { Name = "user" + stamp, Email = "user@example.org" });
			await provider.ConnectCustomerChildUsers(customer.Id, new[] { user.Id });
			await provider.ConnectJobChildUsers(job.Id, new[] { user.Id });

			var nav = await provider.GetNavigationData();
			foreach (var c in nav.Customers)
				Console.WriteLine($"Customer {c.Id} {c.Name} jobs [{string.Join(",", c.JobIds)}] users [{string.Join(",", c.UserIds)}]");
			foreach (var j in nav.Jobs)
				Console.WriteLine($"Job {j.Id} {j.Name} customer {j.CustomerId} users [{string.Join(",", j.UserIds)}]");
			foreach (var u in nav.Users)
				Console.WriteLine($"User {u.Id} {u.Name} customers [{string.Join(",", u.CustomerIds)}] jobs [{string.Join(",", u.JobIds)}]");
			foreach (var item in await provider.GetDatabaseReport())
				Console.WriteLine($"Report {item.Level}: {item.Message}");

			try
			{
				await provider.LoginId(user.Id, "password");
			}
			catch (CarbonException ex)
			{
				Console.WriteLine($"LoginId refused: {ex.Code} {ex.Message}");
			}
			if (args.Length < 4)
				return 0;

			var ended = new TaskCompletionSource();
			var progress = new Progress<string>(line =>
			{
				Console.WriteLine(line);
				if (line.StartsWith("END|")) ended.TrySetResult();
			});
			await provider.StartJobUpload(new UploadParameters { JobId = job.Id, Sources = new FileSystemInfo[] { new DirectoryInfo(args[2]) } }, progress);
			await ended.Task;
			await foreach (var blob in provider.ListJobBlobs(customer.Name, job.Name))
				Console.WriteLine($"Blob {blob.Name} {blob.Length} {blob.ContentType} {blob.Modified:s}");
			Console.WriteLine(await provider.RunComparison());
			return 0;
		}
	}
}
