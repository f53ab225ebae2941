using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon.CopyJob
{
	/// <summary>
	/// Class describing a successful copy.
	/// </summary>
	public class CopyJobFinishedObjectInfoValue
	{
		//
		// Constructor
		//
		public CopyJobFinishedObjectInfoValue()
		{ }

		/// <summary>
		/// correlation ID
		/// </summary>
		[JsonProperty(PropertyName = "CorrelationId")]
		public string CorrelationId { get; set; }

		/// <summary>
		/// Event text.
		/// </summary>
		[JsonProperty(PropertyName = "Event")]
		public string Event { get; set; }

		/// <summary>
		/// ID of the job
		/// </summary>
		[JsonProperty(PropertyName = "JobId")]
		public string JobId { get; set; }

		/// <summary>
		/// The URL of the source item.
		/// </summary>
		[JsonProperty(PropertyName = "SourceObjectFullUrl")]
		public string SourceObjectFullUrl { get; set; }

		/// <summary>
		/// ID of the target list.
		/// </summary>
		[JsonProperty(PropertyName = "TargetListId")]
		public string TargetListId { get; set; }

		/// <summary>
		/// Indicates the relative URL of destination object.
		/// </summary>
		[JsonProperty(PropertyName = "TargetObjectSiteRelativeUrl")]
		public string TargetObjectSiteRelativeUrl { get; set; }

		/// <summary>
		/// Indicates the id of final object.
		/// </summary>
		[JsonProperty(PropertyName = "TargetObjectUniqueId")]
		public string TargetObjectUniqueId { get; set; }

		/// <summary>
		/// Target server URL.
		/// </summary>
		[JsonProperty(PropertyName = "TargetServerUrl")]
		public string TargetServerUrl { get; set; }

		/// <summary>
		/// Target site ID
		/// </summary>
		[JsonProperty(PropertyName = "TargetSiteId")]
		public string TargetSiteId { get; set; }

		/// <summary>
		/// Target web Id
		/// </summary>
		[JsonProperty(PropertyName = "TargetWebId")]
		public string TargetWebId { get; set; }

		/// <summary>
		/// Time
		/// </summary>
		[JsonProperty(PropertyName = "Time")]
		public string Time { get; set; }
	}
}
