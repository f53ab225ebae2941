namespace zenririx.SPApps.Common.ServerActions.Actions.ListCommon
{
    /// <summary>
    /// Setting object class for the list actions that load the items of a list (the archive action):
    /// the list settings of <see cref="ListActionData"/>.
    /// </summary>
    public class LoadListActionData : ListActionData
    {
    }
}
