using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon.CopyJob
{
	/// <summary>
	/// Class describing an "extended" migration job.
	/// </summary>
	public class CopyMigrationInfoExtended
	{
		//
		// Constructor
		//
		public CopyMigrationInfoExtended()
		{ }

		/// <summary>
		/// This field is returned only if audit log is enabled on the site collection. This is encryption key that was used
		/// for encrypting the corresponding audit log
		/// queue.
		/// </summary>
		[JsonProperty(PropertyName = "EncryptionKey")]
		public string EncryptionKey { get; set; }

		/// <summary>
		/// ID of the job that was just started.
		/// </summary>
		[JsonProperty(PropertyName = "JobId")]
		public Guid JobId { get; set; }

		/// <summary>
		/// Job queue URI used to poll additional information about this job.
		/// </summary>
		[JsonProperty(PropertyName = "JobQueueUri")]
		public string JobQueueUri { get; set; }

		/// <summary>
		/// List item id
		/// </summary>
		[JsonProperty(PropertyName = "SourceListItemUniqueIds")]
		public Guid[] SourceListItemUniqueIds { get; set; }
	}
}
