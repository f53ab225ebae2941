/*
 * Grants one permission level on a single SharePoint list item to a set of users and groups, then
 * publishes what was granted as the action's output. ExecuteSpecificListActionAsync receives the
 * evaluated expression results, keys them by control name and passes them to
 * EvaluateUserAndGroupPermission. That method makes sure the item has its own role assignments,
 * resolves the role definition by ID or by name, and adds one assignment per principal. Every
 * SharePoint call goes through the shared app-principal context, with a round trip after each
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.SharePoint.Client;

using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Actions.ListItemCommon;
using zenririx.SPApps.Common.ServerActions.Actions.Permissions.Common;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.Permissions.AddItemPermissions
{
    public class AddItemPermissionsAction : ListItemAction
    {
        #region Properties

        private AddItemPermissionsActionData _actionData;

        protected AddItemPermissionsActionData ActionData
        {
            get
            {
                return _actionData;
            }
            set
            {
                _actionData = value;
            }
        }

        #endregion

        #region Constructors

        public AddItemPermissionsAction(AddItemPermissionsActionData actionData, ExecuteActionsRunnerData runnerData)
            : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        #endregion

        #region BaseAction Members

        protected override async Task ExecuteSpecificListActionAsync(List list, ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            // If any result is null the action ends quietly: no permissions change and no output
            // is set.
            if (evaluationResults.AnyNull())
            {
                return;
            }

            Dictionary<string, ExpressionEvaluationResult> evalaResultModel = GetEvaluationResultModel(evaluationResults);

            await EvaluateUserAndGroupPermission(list, evalaResultModel);
        }

        #endregion

        #region Private methods

        private async Task EvaluateUserAndGroupPermission(List list, Dictionary<string, ExpressionEvaluationResult> evalaResultModel)
        {
            // The values are read as strings, so the permission level can hold either a numeric ID
            // or a role name.
            var itemId = evalaResultModel[AddItemPermissionsActionControlData.ListItemID].EvaluationResult?.ToString();
            var permissionLevel = evalaResultModel[AddItemPermissionsActionControlData.PermissionLevel].EvaluationResult?.ToString();
            var usersAndGroups = evalaResultModel[AddItemPermissionsActionControlData.UserOrGroup].EvaluationResult?.ToString();

            var roleDefinitionProvider = RoleDefinitionProvider;
            var listItem = list.GetItemById(itemId);

            // HasUniqueRoleAssignments has to be loaded and executed before it is read, or the
            // client object model throws when the property is accessed.
            ExecutionContext.AppPrincialContext.Load(listItem, i => i.HasUniqueRoleAssignments);
            await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();

            if (!listItem.HasUniqueRoleAssignments)
            {
                // Passing true copies the inherited assignments, so principals who already had
                // access keep it; false leaves child scopes untouched.
                listItem.BreakRoleInheritance(true, false);
                await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();

                // The flag is loaded again to confirm that inheritance is really broken before any
                // assignments are added.
                ExecutionContext.AppPrincialContext.Load(listItem, i => i.HasUniqueRoleAssignments);
                await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();

                if (!listItem.HasUniqueRoleAssignments)
                {
                    throw new InvalidOperationException("The item does not have unique permissions and breaking his permissions has failed");
                }
            }

            // For example, "5" parses and is looked up by ID, while "Contribute" fails to parse
            // and is looked up by name; the error message below follows the same branch.
            bool parseSucceeded = Int32.TryParse(permissionLevel, out int permissionLevelId);
            var roleDefinition = parseSucceeded
                ? await roleDefinitionProvider.GetRoleDefinitionByIdAsync(permissionLevelId)
                : await roleDefinitionProvider.GetRoleDefinitionByNameAsync(permissionLevel);

            if (roleDefinition == null)
            {
                if (parseSucceeded)
                {
                    throw new Exception($"A role definition with id: {permissionLevelId} was not found.");
                }
                else
                {
                    throw new Exception("A role definition with name: " + permissionLevel + " was not found. Check your Disguise list for the available role definition names.");
                }
            }

            var usersAndGroupsModel = await ParseUsersOrGroupsAsync(usersAndGroups);

            // Users are handled before groups, and each assignment runs in its own round trip, so
            // a failure partway through leaves the earlier grants in place.
            foreach (var user in usersAndGroupsModel.Users)
            {
                await AddRoleToThePrincipal(listItem, roleDefinition, user);
            }

            foreach (var group in usersAndGroupsModel.Groups)
            {
                await AddRoleToThePrincipal(listItem, roleDefinition, group);
            }

            var userEmails = usersAndGroupsModel.GetUserEmails();
            var groupNames = usersAndGroupsModel.GetGroupNames();

            // The output needs the ID as an integer, so a non-numeric value throws here, after the
            // grants have already been made.
            if (!Int32.TryParse(itemId, out int iItemId))
            {
                throw new InvalidOperationException("Item ID is required for this action.");
            }

            var output = new AddItemPermissionsActionOutputs()
            {
                ItemID = iItemId,
                PermissionID = roleDefinition.Id,
                PermissionName = roleDefinition.Name,
                UserEmails = userEmails.ToArray(),
                GroupNames = groupNames.ToArray()
            };
            SetOutput(output);
        }

        /// <summary>
        /// Each call builds a binding collection that holds only the one role definition and adds
        /// it to the item as a new assignment for the principal.
        /// </summary>
        private async Task AddRoleToThePrincipal(ListItem listItem, RoleDefinition roleDefinition, Principal principal)
        {
            var roleDefinitionBindingCollection = new RoleDefinitionBindingCollection(ExecutionContext.AppPrincialContext);
            roleDefinitionBindingCollection.Add(roleDefinition);

            listItem.RoleAssignments.Add(principal, roleDefinitionBindingCollection);
            await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();
        }

        #endregion

        #region IRunnableAction Members

        /// <summary>
        /// Returns the typed data that was passed to the constructor.
        /// </summary>
        protected override BaseActionData GetActionData()
        {
            return ActionData;
        }

        #endregion
    }
}
