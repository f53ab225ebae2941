using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerActions.Actions.AddUsersToSite
{
    /// <summary>
    /// A user ensured on a site, as the add-users action reports it in its output.
    /// </summary>
    public class SPUserData
    {
        public SPUserData(User user)
        {
            Id = user.Id;
            LoginName = user.LoginName;
            Title = user.Title;
            Email = user.Email;
        }

        public int Id { get; set; }

        public string LoginName { get; set; }

        public string Title { get; set; }

        public string Email { get; set; }
    }
}
