/*
 * Lists three item update modes; overwrite-version is 0, the enum's default.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.ListItemCommon
{
    public enum UpdateBehavior
    {
        UPDATEOVERWRITEVERSION = 0,
        SYSTEMUPDATE = 1,
        UPDATEINCREASEVERSION = 2
    }
}
