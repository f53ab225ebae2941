/*
 * Looks up a web's role definitions, or permission levels, by name or by id from a cache filled in
 * one query. Each lookup calls SetupAsync first. SetupAsync loads Web.RoleDefinitions only when a
 * dictionary is missing or a refresh is asked for, and both shown callers pass false. An unknown
 * name or id raises an exception instead of returning null.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerUtilities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.Permissions.Common
{
    public class RoleDefinitionProvider
    {
        private readonly ClientContext _context;
        /// <summary>
        /// The two dictionaries are always rebuilt together, so both hold the same definitions.
        /// </summary>
        private Dictionary<string, RoleDefinition> _roleDefinitionsByName;
        private Dictionary<int, RoleDefinition> _roleDefinitionById;

        public RoleDefinitionProvider(ClientContext context)
        {
            _context = context;
        }

        private async Task SetupAsync(bool refreshCache)
        {
            // If either cache is missing, or a refresh is requested, both caches are replaced from
            // a fresh load.
            if (_roleDefinitionsByName == null || _roleDefinitionById == null || refreshCache)
            {
                _roleDefinitionsByName = new Dictionary<string, RoleDefinition>();
                _roleDefinitionById = new Dictionary<int, RoleDefinition>();

                var roleAssignments = _context.Web.RoleDefinitions;
                _context.Load(roleAssignments);
                await _context.ExecuteQueryRetryAsync();

                foreach (var role in roleAssignments)
                {
                    // Assigning through the indexer means a repeated key overwrites the earlier
                    // entry instead of throwing.
                    _roleDefinitionsByName[role.Name] = role;
                    _roleDefinitionById[role.Id] = role;
                }
            }
        }

        public async Task<RoleDefinition> GetRoleDefinitionByNameAsync(string name)
        {
            await SetupAsync(false);

            // The dictionary uses the default string comparer, so names are case-sensitive: "Read"
            // does not match "read".
            if (_roleDefinitionsByName.TryGetValue(name, out var value))
            {
                return value;
            }
            else
            {
                throw new Exception("Unable to find Permission Level: " + name);
            }
        }

        public async Task<RoleDefinition> GetRoleDefinitionByIdAsync(int id)
        {
            // This shares the cache filled by a name lookup, so after the first call no further
            // query runs.
            await SetupAsync(false);
            if (_roleDefinitionById.TryGetValue(id, out var value))
            {
                return value;
            }
            else
            {
                throw new Exception("Unable to find Role id " + id);
            }
        }
    }
}
