// Stands in for OfficeDevPnP.Core's WebExtensions.AddUserToGroup(web, groupId, userLoginName)
// (namespace Microsoft.SharePoint.Client), called by 002's "add SP group members" action.
namespace Microsoft.SharePoint.Client
{
    public static class WebGroupExtensions
    {
        /// <summary>Ensures the user on the web and adds it to the site group with that id, at once.</summary>
        public static void AddUserToGroup(this Web web, int groupId, string userLoginName)
        {
            var group = web.SiteGroups.GetById(groupId);
            var user = web.EnsureUser(userLoginName);
            group.Users.AddUser(user);
            web.Context.ExecuteQuery();
        }
    }
}
