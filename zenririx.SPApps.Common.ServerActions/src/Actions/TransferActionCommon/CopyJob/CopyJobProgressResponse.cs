using Newtonsoft.Json;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon.CopyJob
{
	/// <summary>
	/// Class describing a response to a copy job progress request.
	/// </summary>
	public class CopyJobProgressResponse
	{
		//
		// Constructor
		//
		public CopyJobProgressResponse(
			string responce)
		{
			// Json.NET returns null for a null or empty string, so the next lines would then throw
			// a NullReferenceException.
			var v = JsonConvert.DeserializeObject<CopyJobProgressResponseValue>(responce);

			// Only the job state and the logs are copied; a missing "JobState" leaves the enum at
			// its default value.
			JobState = v.JobState;
			Logs = v.Logs;
		}

		/// <summary>
		/// State of the job.
		/// </summary>
		[JsonIgnore]
		public MigrationJobState JobState { get; set; }

		/// <summary>
		/// List of log messages.
		/// </summary>
		[JsonIgnore]
		public List<string> Logs { get; set; }
	}
}
