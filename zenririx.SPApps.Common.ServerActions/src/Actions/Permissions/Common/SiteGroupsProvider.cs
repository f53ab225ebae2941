/*
 * Looks up SharePoint site groups for one client context. On first use it loads every site group's
 * id, title and login name into an array, and fills two dictionaries: one keyed by title, ignoring
 * case, and one keyed by id. Name and id lookups check those dictionaries first and then fall back
 * to the array, while login-name lookups always scan the array. The three associated-group names
 * are read from the web's associated-group properties, each with its own server round trip.
 * Invalidate clears the array and both dictionaries so that the next call reloads.
 */
using Microsoft.SharePoint.Client;
using zenririx.PartnerPortal.Connectors.Models.SharePoint;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.Permissions.Common
{
    public class SiteGroupsProvider
    {
        /// <summary>
        /// Null until a load succeeds. Null also means "not loaded", so after a failed load the
        /// next call tries again.
        /// </summary>
        Group[] Groups;
        private readonly Dictionary<string, Group> _nameCache = new Dictionary<string, Group>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<int, Group> _idCache = new Dictionary<int, Group>();
        private ClientContext _Context;

        public SiteGroupsProvider(ClientContext context)
        {
            SetContext(context);
        }

        public ClientContext Context { get => _Context; }

        private void SetContext(ClientContext value)
        {
            _Context = value;
        }

        /// <param name="force">if true, forcast to load data again</param>
        public async Task<Group[]> GetSiteGroupsAsync(bool force = false)
        {
            if (Groups == null || force)
            {
                // Cleared before the query so that if the request throws, the previous result is
                // not kept.
                Groups = null;
                try
                {
                    // Only Id, Title and LoginName are requested, so other Group properties are
                    // not populated on these objects.
                    var roles = Context.LoadQuery(Context.Web.SiteGroups.Include(r => r.Id, r => r.Title, r => r.LoginName));
                    await Context.ExecuteQueryRetryAsync();

                    Groups = roles.ToArray();
                    foreach (var role in Groups)
                    {
                        // Titles are keyed without regard to case, so when two titles differ only
                        // by case the later one wins.
                        _nameCache[role.Title] = role;
                        _idCache[role.Id] = role;
                    }
                }
                catch (ServerException ex)
                {
                    // Only ServerException is wrapped. Any other exception passes through
                    // unchanged.
                    throw new Exception("Error accessing SharePoint.", ex);
                }
            }
            return Groups;
        }

        /// <param name="groupName">name of group or <see cref="SpConstants.GroupNameAssociatedOwners"/>, <see cref="SpConstants.GroupNameAssociatedMembers"/>, <see cref="SpConstants.GroupNameAssociatedVisitors"/></param>
        public async Task<Group> GetGroupByNameAsync(string groupName)
        {
            // Entries may come from a full load, keyed by title, or from an earlier call here,
            // keyed by the name exactly as passed, including associated-group names.
            if (_nameCache.TryGetValue(groupName, out var cached)) return cached;

            Group result = null;
            // treat associated owners etc. specially
            if (string.Equals(groupName, SpConstants.GroupNameAssociatedOwners, StringComparison.OrdinalIgnoreCase))
            {
                result = Context.Web.AssociatedOwnerGroup;
            }
            else if (string.Equals(groupName, SpConstants.GroupNameAssociatedMembers, StringComparison.OrdinalIgnoreCase))
            {
                result = Context.Web.AssociatedMemberGroup;
            }
            else if (string.Equals(groupName, SpConstants.GroupNameAssociatedVisitors, StringComparison.OrdinalIgnoreCase))
            {
                result = Context.Web.AssociatedVisitorGroup;
            }
            // A non-null result here is an associated group. Its properties are fetched in a
            // separate round trip, and the full group list is not loaded for it.
            if (result != null)
            {
                Context.Load(result);
                await Context.ExecuteQueryRetryAsync();
            }
            else
            {
                // A name that matches neither an associated group nor any title returns null and
                // is not cached, so it is searched again on every call.
                var groups = await GetSiteGroupsAsync();
                result = groups.FirstOrDefault(g => string.Equals(g.Title, groupName, StringComparison.OrdinalIgnoreCase));
            }
            if (result != null)
            {
                _nameCache[groupName] = result;
            }
            return result;
        }

        /// <param name="groupId">id of group</param>
        public async Task<Group> GetGroupByIdAsync(int groupId)
        {
            if (_idCache.TryGetValue(groupId, out var cached)) return cached;

            var groups = await GetSiteGroupsAsync();
            var result = groups.FirstOrDefault(g => g.Id == groupId);
            if (result != null)
            {
                _idCache[groupId] = result;
            }
            return result;
        }

        public async Task<Group> GetGroupByLoginNameAsync(string loginName)
        {
            var groups = await GetSiteGroupsAsync();
            // Login names have no cache, so each call scans the array and loads it first if
            // needed.
            var result = groups.FirstOrDefault(g => string.Equals(g.LoginName, loginName, StringComparison.OrdinalIgnoreCase));
            return result;
        }

        public void Invalidate()
        {
            Groups = null;
            _nameCache.Clear();
            _idCache.Clear();
        }
    }
}
