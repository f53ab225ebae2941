using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerActions.Helpers
{
    /// <summary>
    /// What kind of principal a site user or group entry is (UsersAndGroups keeps only real users'
    /// e-mails and real groups' titles).
    /// </summary>
    public static class PrincipalExtensions
    {
        /// <summary>
        /// True for a SharePoint group, a security group or a distribution list.
        /// </summary>
        public static bool IsGroup(this Principal principal)
        {
            return principal.PrincipalType == PrincipalType.SharePointGroup
                || principal.PrincipalType == PrincipalType.SecurityGroup
                || principal.PrincipalType == PrincipalType.DistributionList;
        }

        /// <summary>
        /// True for a single person.
        /// </summary>
        public static bool IsUser(this Principal principal)
        {
            return principal.PrincipalType == PrincipalType.User;
        }
    }
}
