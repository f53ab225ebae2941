using Newtonsoft.Json;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon.CopyJob
{
	/// <summary>
	/// Class describing a response to a copy job request.
	/// </summary>
	public class CopyJobResponseValue
	{
		//
		// Constructor
		//
		public CopyJobResponseValue()
		{
		}

		/// <summary>
		/// Responce data.
		/// </summary>
		[JsonProperty(PropertyName = "value")]
		public List<CopyMigrationInfoExtended> value { get; set; }
	}
}
