namespace zenririx.SPApps.Common.ServerActions.Actions.StopSharingItem
{
    /// <summary>
    /// Names under which the stop-sharing action reads its evaluated settings: the JSON names of
    /// <see cref="StopSharingItemActionData"/>.
    /// </summary>
    public static class InputData
    {
        public const string ItemId = "ItemId";
    }
}
