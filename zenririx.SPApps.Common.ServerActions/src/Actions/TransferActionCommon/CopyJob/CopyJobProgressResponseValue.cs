using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon.CopyJob
{
	/// <summary>
	/// Class describing a response to a copy job progress request.
	/// </summary>
	public class CopyJobProgressResponseValue
	{
		//
		// Constructor
		//
		public CopyJobProgressResponseValue()
		{ }

		/// <summary>
		/// State of the job.
		/// </summary>
		[JsonProperty(PropertyName = "JobState")]
		public MigrationJobState JobState { get; set; }

		/// <summary>
		/// List of log messages.
		/// </summary>
		[JsonProperty(PropertyName = "Logs")]
		public List<string> Logs { get; set; }
	}
}
