using Newtonsoft.Json;
using System;

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon.CopyJob
{
	/// <summary>
	/// Class describing a copy job request.
	/// </summary>
	public class CopyJobRequest
	{
		//
		// Constructor
		//
		public CopyJobRequest()
		{
		}

		/// <summary>
		/// Object unique URIs for export.
		/// </summary>
		[JsonProperty(PropertyName = "exportObjectUris")]
		public string[] exportObjectUris { get; set; }

		/// <summary>
		/// Destination URL.
		/// </summary>
		[JsonProperty(PropertyName = "destinationUri")]
		public string destinationUri { get; set; }

		/// <summary>
		/// Options of the copy job.
		/// </summary>
		[JsonProperty(PropertyName = "options")]
		public CopyMigrationOptionsExtended options { get; set; }

		/// <summary>
		/// Property names are fixed by JsonProperty, so renaming a C# property does not change the
		/// request body.
		/// </summary>
		public string SerializeRequest()
		{
			return JsonConvert.SerializeObject(this);
		}
	}
}
