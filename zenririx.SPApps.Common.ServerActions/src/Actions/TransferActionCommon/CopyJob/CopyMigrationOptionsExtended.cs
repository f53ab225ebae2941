using Microsoft.SharePoint.Client;
using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon.CopyJob
{
	/// <summary>
	/// Class describing an "extended" set of migration options.
	/// </summary>
	public class CopyMigrationOptionsExtended 
	{
		//
		// Constructor
		//
		public CopyMigrationOptionsExtended()
		{ }

		/// <summary>
		/// Allow schema mismatches between destination list and source.
		/// </summary>
		public bool AllowSchemaMismatch { get; set; }

		/// <summary>
		/// Allow smaller version limit on destination than source.
		/// </summary>
		public bool AllowSmallerVersionLimitOnDestination { get; set; }

		/// <summary>
		/// Should version history be ignored.
		/// </summary>
		public bool IgnoreVersionHistory { get; set; }

		/// <summary>
		/// Is move mode enabled.
		/// </summary>
		public bool IsMoveMode { get; set; }

		/// <summary>
		/// Behavior when the destination already contains content or files
		/// that have same URL as any of the source records.
		/// </summary>
		public MigrationNameConflictBehavior NameConflictBehavior { get; set; }
	}
}
