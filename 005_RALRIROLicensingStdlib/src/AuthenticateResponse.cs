/*
 * Result of an authentication request, built on ResponseBase. It carries the user's identity and
 * roles, the names of resources the user can reach, the customers with their jobs, the associated
 * entity's details, login counters and limits, and the client Mac. Most scalar fields are
 * nullable, so an absent value stays distinct from zero or false.
 */
using System;

namespace RALRIRO.Licensing.Stdlib
{
	public sealed class AuthenticateResponse : ResponseBase
	{
		public AuthenticateResponse() { }

		/// <summary>
		/// Sets only Mac; every other member keeps its default, so Result is the first
		/// LicensingResult value, Success.
		/// </summary>
		public AuthenticateResponse(string mac)
		{
			Mac = mac;
		}

		public string Id { get; set; }

		public DataLocationType DataLocation { get; set; }

		public string UserName { get; set; }

		public string Email { get; set; }

		public string Roles { get; set; }

		public string Filter { get; set; }

		/// <summary>
		/// The four name arrays start empty rather than null because ToString passes them straight
		/// to string.Join, which throws ArgumentNullException on a null array.
		/// </summary>
		public string[] CloudCustomerNames { get; set; } = Array.Empty<string>();

		public string[] CloudJobNames { get; set; } = Array.Empty<string>();

		public string[] VartreeNames { get; set; } = Array.Empty<string>();

		public string[] DashboardNames { get; set; } = Array.Empty<string>();

		public AuthenticateCustomer[] Customers { get; set; } = Array.Empty<AuthenticateCustomer>();

		public DateTime? Sunset { get; set; }

		public string EntityId { get; set; }

		public string EntityName { get; set; }

		public string EntityDisplayName { get; set; }

		public string EntityCorporation { get; set; }

		public DateTime? EntitySunset { get; set; }

		public bool? EntityInactive { get; set; }

		public string EntitySignInLogo { get; set; }

		public string EntityLogo { get; set; }

		public CosmosDocumentType? EntityType { get; set; }

		public string Comment { get; set; }

		public string Version { get; set; }

		public string MinVersion { get; set; }

		public int? Sequence { get; set; }

		public string LoginMacs { get; set; }

		public int? LoginCount { get; set; }

		public int? LoginMax { get; set; }

		public int? MaxJobs { get; set; }

		public DateTime? LastLogin { get; set; }

		public bool? Recovered { get; set; }

		public DateTime Created { get; set; }

		/// <summary>
		/// Unlike the arrays above, GuestJobs has no initializer and stays null until it is
		/// assigned.
		/// </summary>
		public GuestJob[] GuestJobs { get; set; }

		public string Mac { get; set; }

		public DateTime GeneratedUtc { get; set; }

		public string ProductKey { get; set; }

		public override string ToString()
		{
			var cloudCustomerNames = string.Join(",", CloudCustomerNames);
			var cloudJobNames = string.Join(",", CloudJobNames);
			var vartreeNames = string.Join(",", VartreeNames);
			var dashboardNames = string.Join(",", DashboardNames);
			// Customers?.Length makes a null Customers print as # with no count, while two
			// customers print as #2. Sunset, the entity fields and the version fields are left out
			// of this text.
			return
				$"AuthenticateResponse({base.ToString()},{DataLocation},{Id},{UserName},{Email},{LoginMacs},{ProductKey},#{Customers?.Length},[{cloudCustomerNames}],[{cloudJobNames}],[{vartreeNames}],[{dashboardNames}])";
		}
	}
}
