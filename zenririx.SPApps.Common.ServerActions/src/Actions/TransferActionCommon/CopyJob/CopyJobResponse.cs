using Newtonsoft.Json;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon.CopyJob
{
	/// <summary>
	/// Class describing a response to a copy job request.
	/// </summary>
	public class CopyJobResponse
	{
		//
		// Constructor
		//
		public CopyJobResponse(
			string responce)
		{
			// The job list is taken over as is; it stays null if the JSON has no "value" member.
			var v = JsonConvert.DeserializeObject<CopyJobResponseValue>(responce);

			value = v.value;
		}

		/// <summary>
		/// Responce data.
		/// </summary>
		[JsonIgnore]
		public List<CopyMigrationInfoExtended> value { get; set; }
	}
}
