namespace zenririx.Common.ServiceData.BA.TriggeringActions
{
    /// <summary>
    /// Numbers are explicit so stored values keep their meaning if members are reordered.
    /// </summary>
    public enum TriggeringActionHistoryType
    {
        SAItemsHistory = 0,
        TAItemsHistory = 1,
        TAHttpHistory = 2
    }
}
