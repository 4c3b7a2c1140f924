/*
 * One report finding, with its level and message and the ids of the customer, job and user it
 * concerns. The constructor sets all five.
 */
namespace RALRIRO.Carbon.Licensing.Shared.Entities
{
	/// <summary>
	/// One finding of the database report.
	/// </summary>
	public sealed class ReportItem
	{
		public ReportItem(int level, string customerId, string jobId, string userId, string message)
		{
			Level = level;
			CustomerId = customerId;
			JobId = jobId;
			UserId = userId;
			Message = message;
		}

		public int Level { get; set; }

		public string CustomerId { get; set; }

		public string JobId { get; set; }

		public string UserId { get; set; }

		public string Message { get; set; }
	}
}
