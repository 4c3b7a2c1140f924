/*
 * Pairs a JobName with a Variable, as listed in AuthenticateResponse.GuestJobs.
 */
namespace RALRIRO.Licensing.Stdlib
{
	public sealed class GuestJob
	{
		public string JobName { get; set; }

		public string Variable { get; set; }

		public override string ToString()
		{
			return $"GuestJob({JobName},{Variable})";
		}
	}
}
