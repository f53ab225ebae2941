using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using zenririx.SPApps.Common.ServerActions.Helpers;
using zenririx.SPApps.Common.ServerAPI;

namespace zenririx.SPApps.Common.ServerActions.Actions.Permissions.Common
{
    /// <summary>
    /// A class for containing references to Users and Groups
    /// </summary>
    public class UsersAndGroups
    {
        private List<Principal> _users;
        private List<Group> _groups;

        /// <summary>
        /// An instance constructor for UsersAndGroups
        /// </summary>
        public UsersAndGroups()
        {
            _users = new List<Principal>();
            _groups = new List<Group>();
        }

        /// <summary>
        /// A list of User objects
        /// </summary>
        public List<Principal> Users
        {
            get { return _users; }
            private set { _users = value; }
        }

        /// <summary>
        /// A list of Group objects
        /// </summary>
        public List<Group> Groups
        {
            get { return _groups; }
            private set { _groups = value; }
        }

        /// <summary>
        /// A method for removing duplicates from this object's list of Users and list of Groups
        /// </summary>
        public void RemoveDuplicates()
        {
            // Distinct keeps the first occurrence of each principal or group as judged by the
            // comparers, so list order is preserved; this replaces the list instances, so any list
            // references taken before this call keep their duplicates.
            Users = Users.Distinct(new PrincipalComparer()).ToList();
            Groups = Groups.Distinct(new GroupComparer()).ToList();
        }

        /// <summary>
        /// A method for getting all email addresses in this object's list of Users
        /// </summary>
        public List<string> GetUserEmails()
        {
            // Only entries that are User instances and not flagged as groups yield an email; other
            // Principal kinds are silently dropped, and a user with no email contributes a null.
            return Users.OfType<User>().Where(user => !user.IsGroup()).Select(user => user.Email).ToList();
        }

        /// <summary>
        /// A method for getting all titles in this object's list of Groups
        /// </summary>
        public List<string> GetGroupNames()
        {
            // Groups that IsUser reports as users are excluded from the returned titles.
            return Groups.Where(group => !group.IsUser()).Select(group => group.Title).ToList();
        }

        /// <summary>
        /// A method for trying to get a SP User by filtering the site's UserCollection
        /// </summary>
        /// <param name="entry">An email address of a User</param>
        /// <param name="usersProvider">A SiteUsersProvider object, which resolves users of the site</param>
        /// <param name="throwError">A boolean which determines whether an error is thrown if the User can't be found</param>
        /// <returns>A boolean anticipating whether the User was found, and is non-null</returns>
        public async Task<bool> TryAddUserAsync(string entry, SiteUsersProvider usersProvider, bool throwError)
        {
            bool success = false;

            // A null result counts as not found; the entry is never added as a null element.
            try
            {
                var user = await usersProvider.EnsureUserAsync(entry);
                if (user != null)
                {
                    Users.Add(user);
                    success = true;
                }
                else if (throwError)
                {
                    // Thrown only when the caller asks for it; otherwise a missing user just returns
                    // false and the list is unchanged.
                    throw new Exception("No user with specified email address could be found: " + entry);
                }
            }
            catch (Exception)
            {
                if (throwError)
                {
                    throw;
                }
            }

            return success;
        }

        /// <summary>
        /// A method for trying to get a SP Group by filtering the site's GroupCollection
        /// </summary>
        /// <param name="entry">A name of a Group</param>
        /// <param name="groupsProvider">A SiteGroupsProvider object, which resolves groups of the site</param>
        /// <param name="throwError">A boolean which determines whether an error is thrown if the Group can't be found</param>
        /// <returns>A boolean anticipating whether the Group was found, and is non-null</returns>
        public async Task<bool> TryAddGroupAsync(string entry, SiteGroupsProvider groupsProvider, bool throwError)
        {
            bool success = false;

            // As with users, a null lookup result means not found and nothing is added.
            var group = await groupsProvider.GetGroupByNameAsync(entry);
            if (group != null)
            {
                Groups.Add(group);
                success = true;
            }
            else if (throwError)
            {
                // Thrown only when throwError is set; otherwise false is returned and Groups is
                // unchanged.
                throw new Exception("No group with specified name could be found: " + entry);
            }
            return success;
        }
    }
}
