namespace zenririx.SPNotifications.API.Transfer.Models
{
	/// <summary>
	/// IsMigration, read by TriggeredActionsTransferProvider: a transfer that moves a site's triggered
	/// actions to another back end keeps their reference ids and HTTP trigger API keys. None of the
	/// transfer endpoints sets it, so a container is an ordinary transfer unless a caller says so.
	/// </summary>
	public partial class TransferContainerModel
	{
		public bool IsMigration { get; set; }
	}
}
