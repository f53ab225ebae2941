using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon
{
	/// <summary>
	/// Copy or move source objet class.
	/// </summary>
	class CopyMoveSourceObject
	{
        /// <summary>
        /// New CopyMoveSourceObject instance.
        /// </summary>
        public CopyMoveSourceObject()
        {
        }

		/// <summary>
		/// Source object.
		/// </summary>
		public ClientObject SPObject { get; set; }

		/// <summary>
		/// Source object type.
		/// </summary>
		public ECopyMoveSourceObjectType ObjectType { get; set; }

		/// <summary>
		/// Sever-relative URL.
		/// </summary>
		public string ServerRelativeUrl { get; set; }
	}
}
