/*
 * Treats two SharePoint groups as equal when their Id values match, so hash-based sets and
 * Distinct drop duplicates by Id.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerActions.Actions.Permissions.Common
{
    internal class GroupComparer : IEqualityComparer<Group>
    {
        public bool Equals(Group x, Group y)
        {
            return x?.Id == y?.Id;
        }

        public int GetHashCode(Group obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
