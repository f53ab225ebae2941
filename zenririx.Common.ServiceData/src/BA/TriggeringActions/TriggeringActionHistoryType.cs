namespace zenririx.Common.ServiceData.BA.TriggeringActions
{
    /// <summary>
    /// Numbers are explicit so stored values keep their meaning if members are reordered.
    /// </summary>
    public enum TriggeringActionHistoryType
    {
        SAItemsHistory = 0,
        TAItemsHistory = 1,
        // Other names the code uses: an HTTP-triggered run has no list items, only a list of
        // actions.
        ScheduledAction = SAItemsHistory,
        Action = TAItemsHistory,
        HTTP = TAHttpHistory,
        ActionsList = TAHttpHistory,
        TAHttpHistory = 2
    }
}
