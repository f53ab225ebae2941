/*
 * Treats two principals, users or groups, as equal when their Id values match, so hash-based
 * collections keep one entry per Id.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerActions.Actions.Permissions.Common
{
    internal class PrincipalComparer : IEqualityComparer<Principal>
    {
        public bool Equals(Principal x, Principal y)
        {
            return x?.Id == y?.Id;
        }

        public int GetHashCode(Principal obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
