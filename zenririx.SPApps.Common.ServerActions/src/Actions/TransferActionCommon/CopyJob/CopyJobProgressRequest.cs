using Newtonsoft.Json;
using System;

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon.CopyJob
{
	/// <summary>
	/// Class describing a request for a copy job progress notification.
	/// </summary>
	public class CopyJobProgressRequest
	{
		//
		// Constructor
		//
		public CopyJobProgressRequest()
		{ }

		/// <summary>
		/// Gets and Sets copyJobInfo Object
		/// </summary>
		[JsonProperty(PropertyName = "copyJobInfo")]
		public CopyMigrationInfoExtended copyJobInfo { get; set; }

		/// <summary>
		/// The property carries an explicit JSON name, so the body is an object with a single
		/// "copyJobInfo" member.
		/// </summary>
		public string SerializeRequest()
		{
			return JsonConvert.SerializeObject(this);
		}
	}
}
