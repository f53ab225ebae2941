/*
 * Lists three update modes numbered 0 to 2, without StringValue texts.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.ListItemCommon
{
    public enum UpdateBehavior
    {
        UPDATEOVERWRITEVERSION = 0,
        SYSTEMUPDATE = 1,
        UPDATEINCREASEVERSION = 2,
    }
}
