using System.Collections.Generic;
using System.Linq;

namespace RALRIRO.Licensing.Stdlib
{
	/// <summary>
	/// A node of the service's organisation tree: a customer with its jobs below it.
	/// </summary>
	public sealed class OrganisationNode
	{
		public CosmosDocumentType DocType { get; set; }

		public string Id { get; set; }

		public string Name { get; set; }

		public string DisplayName { get; set; }

		public bool Inactive { get; set; }

		public OrganisationNode[] Children { get; set; }

		/// <summary>
		/// The node and everything below it in pre-order, so each parent comes before its children.
		/// </summary>
		public static IEnumerable<OrganisationNode> Flatten(OrganisationNode root)
		{
			return new[] { root }.Concat((root.Children ?? new OrganisationNode[0]).SelectMany(Flatten));
		}
	}
}
