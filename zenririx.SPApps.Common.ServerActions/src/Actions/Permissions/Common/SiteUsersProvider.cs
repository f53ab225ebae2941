/*
 * Resolves SharePoint users for one client context and caches them under lowercased identifiers or
 * login names. EnsureUserAsync both reads and fills the cache. GetUserByIdAsync always queries the
 * server and only adds to the cache, so a later EnsureUserAsync call with the same login name is
 * served from memory.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.Permissions.Common
{
    public class SiteUsersProvider
    {
        private ClientContext _Context;
        private Dictionary<string, User> IdentifierUserCache = new Dictionary<string, User>();

        public SiteUsersProvider(ClientContext context)
        {
            SetContext(context);
        }

        public ClientContext Context { get => _Context; }

        private void SetContext(ClientContext value)
        {
            _Context = value;
        }

        public void Invalidate()
        {
            IdentifierUserCache.Clear();
        }

        public async Task<User> EnsureUserAsync(string identifier)
        {
            // Keys are lowercased with the current culture, so identifiers that differ only in
            // case share one entry. A null identifier throws here.
            if (IdentifierUserCache.TryGetValue(identifier.ToLower(), out var cachedUser)) return cachedUser;

            var user = Context.Web.EnsureUser(identifier);
            Context.Load(user);
            await Context.ExecuteQueryRetryAsync();
            // The user is stored only after the query succeeds, so a failed request caches
            // nothing.
            IdentifierUserCache[identifier.ToLower()] = user;
            return user;
        }

        public async Task<User> GetUserByIdAsync(int userId)
        {
            var user = Context.Web.SiteUsers.GetById(userId);
            Context.Load(user);
            await Context.ExecuteQueryRetryAsync();
            // An existing entry for this login name is kept rather than replaced.
            if (!IdentifierUserCache.ContainsKey(user.LoginName.ToLower()))
            {
                IdentifierUserCache[user.LoginName.ToLower()] = user;
            }
            return user;
        }
    }
}
