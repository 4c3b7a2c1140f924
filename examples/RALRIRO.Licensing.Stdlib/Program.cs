using System;
using System.Linq;
using System.Threading.Tasks;
using RALRIRO.Licensing.Stdlib;

namespace RALRIRO.Licensing.Stdlib.Example
{
	/// <summary>
	/// Usage: &lt;service address&gt; [api key]. Stores a customer with one job, prints the
	/// organisation tree, then asks for a licence and prints the answer.
	/// </summary>
	internal static class Program
	{
		private static async Task<int> Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.WriteLine("Usage: <service address> [api key]");
				return 1;
			}
			using var client = new LicensingClient("RALRIRO.Licensing.Stdlib.Example/1.0", args.ElementAtOrDefault(1), args[0], 20);

			var customer = (await client.UpsertCustomer(new Customer { Id = Guid.NewGuid().ToString("N"), Name = "example-customer" })).Item;
			await client.UpsertJob(new Job { Id = Guid.NewGuid().ToString("N"), Name = LicensingUtility.MakeContainerName("Example Job"), CustomerId = customer.Id });

			foreach (var root in await client.GetOrganisationTree())
				foreach (var node in OrganisationNode.Flatten(root))
					Console.WriteLine($"{(node.DocType == CosmosDocumentType.Job ? "  " : "")}{node.DocType} {node.Id} {node.Name}");

			var licence = await client.FreeLicence("example");
			Console.WriteLine($"Free licence: {licence.Result} {licence.ErrorMessage}");
			return 0;
		}
	}
}
