namespace zenririx.SPApps.Common.ServerActions.Actions.CreateListItem
{
    /// <summary>
    /// Names of the list item actions' item id: the setting the update action reads the evaluated
    /// id of the items to update under (the JSON name of UpdateListItemActionData.ListItemId).
    /// </summary>
    public static class CreateListItemActionOutputs
    {
        public const string ItemID = "ListItemId";
    }
}
