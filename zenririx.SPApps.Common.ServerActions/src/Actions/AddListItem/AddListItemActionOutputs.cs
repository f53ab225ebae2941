/*
 * Result values the add action publishes: the new item's id and link.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.AddListItem
{
	public class AddListItemActionOutputs
	{
		public AddListItemActionOutputs()
		{

		}

		public int? ItemID { get; set; }
		public string ItemLink { get; set; }
	}
}
