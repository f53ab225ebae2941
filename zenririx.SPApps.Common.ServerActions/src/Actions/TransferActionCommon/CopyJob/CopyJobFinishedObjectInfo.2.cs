using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon.CopyJob
{
	/// <summary>
	/// Class describing a successful copy.
	/// </summary>
	public class CopyJobFinishedObjectInfo
	{
		//
		// Constructor
		//
		public CopyJobFinishedObjectInfo(
			string finishInfo)
		{
			// The whole JSON is read into the value type, but only the target unique id is kept;
			// the other fields are dropped.
			var v = JsonConvert.DeserializeObject<CopyJobFinishedObjectInfoValue>(finishInfo);

			TargetObjectUniqueId = v.TargetObjectUniqueId;
		}

		/// <summary>
		/// Unique Id of finished object.
		/// </summary>
		[JsonIgnore]
		public string TargetObjectUniqueId { get; set; }
	}
}
