using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon.CopyJob
{
	/// <summary>
	/// Class holding an error notification item.
	/// </summary>
	public class CopyJobErrorObjectInfoValue
	{
		//
		// Constructor
		//
		public CopyJobErrorObjectInfoValue()
		{ }

		/// <summary>
		/// General messages will keep this as zero GUID.
		/// </summary>
		[JsonProperty(PropertyName = "JobId")]
		public string JobId { get; set; }

		/// <summary>
		/// Indicates the time when error occurred
		/// </summary>
		[JsonProperty(PropertyName = "Time")]
		public string Time { get; set; }

		/// <summary>
		/// TotalRetryCount
		/// </summary>
		[JsonProperty(PropertyName = "TotalRetryCount")]
		public string TotalRetryCount { get; set; }

		/// <summary>
		/// MigrationType
		/// </summary>
		[JsonProperty(PropertyName = "MigrationType")]
		public string MigrationType { get; set; }

		/// <summary>
		/// MigrationDirection
		/// </summary>
		[JsonProperty(PropertyName = "MigrationDirection")]
		public string MigrationDirection { get; set; }

		/// <summary>
		/// ObjectType
		/// </summary>
		[JsonProperty(PropertyName = "ObjectType")]
		public string ObjectType { get; set; }

		/// <summary>
		/// URI indicating the SharePoint object that the error is encountered on.
		/// </summary>
		[JsonProperty(PropertyName = "Url")]
		public string Url { get; set; }

		/// <summary>
		/// Id of item
		/// </summary>
		[JsonProperty(PropertyName = "Id")]
		public string Id { get; set; }


		/// <summary>
		/// If the object with error is part of a migration then this ID will indicate whose the list item that faced the migration.
		/// This schema was designed in a way that, timer job will be tasked to further enumerate sub level objects in case of any SharePoint migration.
		/// </summary>
		[JsonProperty(PropertyName = "SourceListItemIntId")]
		public string SourceListItemIntId { get; set; }

		/// <summary>
		/// Error code.
		/// </summary>
		[JsonProperty(PropertyName = "ErrorCode")]
		public string ErrorCode { get; set; }

		/// <summary>
		/// Error message.
		/// </summary>
		[JsonProperty(PropertyName = "Message")]
		public string Message { get; set; }

		/// <summary>
		/// Helps to map the current error message with other log messages related to the same migration job.
		/// </summary>
		[JsonProperty(PropertyName = "CorrelationId")]
		public string CorrelationId { get; set; }
	}
}
