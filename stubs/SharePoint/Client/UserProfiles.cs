// Stand-in for Microsoft.SharePoint.Client.UserProfiles: PeopleManager and PersonProperties, read from the
// site's users in the store (their "Profile" properties plus account name, name and e-mail).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client.UserProfiles
{
    public class PeopleManager : ClientObject
    {
        public PeopleManager(ClientRuntimeContext context) : base(context) { }

        /// <summary>
        /// Searches only this site's stored principals (full login, the part after the last '|', or
        /// e-mail), not the tenant's user profile service as the real PeopleManager does.
        /// </summary>
        public PersonProperties GetPropertiesFor(string accountName)
        {
            var login = accountName?.Split('|').Last();
            var p = Ctx.SiteData.Principals.FirstOrDefault(x => !x.IsGroup && (string.Equals(x.LoginName, accountName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(x.LoginName?.Split('|').Last(), login, StringComparison.OrdinalIgnoreCase) || string.Equals(x.Email, login, StringComparison.OrdinalIgnoreCase)));
            return new PersonProperties(Ctx, p);
        }
    }

    public class PersonProperties : ClientObject
    {
        readonly StandIn.PrincipalData p;
        internal PersonProperties(ClientContext ctx, StandIn.PrincipalData p) : base(ctx) { this.p = p; }
        internal override bool IsNull => p == null;
        public Dictionary<string, string> UserProfileProperties
        {
            get
            {
                var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (p == null) return d;
                d["AccountName"] = p.LoginName;
                d["PreferredName"] = p.Title;
                d["WorkEmail"] = p.Email;
                d["UserName"] = p.LoginName?.Split('|').Last();
                foreach (var kv in p.Profile) d[kv.Key] = kv.Value;
                return d;
            }
        }
    }
}
