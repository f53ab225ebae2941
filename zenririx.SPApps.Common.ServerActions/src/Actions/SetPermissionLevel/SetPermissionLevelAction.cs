/*
 * Grants a SharePoint permission level to one or more users and groups on a site collection, as
 * one step run by the actions runner. ExecuteActionAsync turns the evaluated expression results
 * into an EvaluatedActionData held in _evaluatedData, checks the required values, then calls
 * SetActionPermissions. That method builds a client context for the target site, resolves the role
 * definition and binds it to each parsed principal. Failures on single principals are logged and
 * collected rather than thrown, so the output reports which users and groups failed.
 * _evaluatedData must be set before any helper runs, since each one reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions.Actions.Permissions.Common;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.SetPermissionLevel
{
    public class SetPermissionLevelAction : BaseAction
    {
        protected SetPermissionLevelActionData ActionData { get; set; }

        /// <summary>
        /// Filled on each ExecuteActionAsync call and read by GetRoleDefinitionAsync, both
        /// AssignRoleDefinitionAsync overloads and SetActionPermissions.
        /// </summary>
        private EvaluatedActionData _evaluatedData;

        /// <summary>
        /// Maps lower-cased localized or English permission level names to the English role name
        /// looked up on the site. Keys are lowered here and the input is lowered before lookup, so
        /// matching ignores case: "LESEN" becomes "lesen" and resolves to "Read". Both "Hinzufügen
        /// und Bearbeiten" and "Beitragen" map to "Contribute".
        /// </summary>
        private readonly Dictionary<string, string> _commonRoleTranslitations = new Dictionary<string, string>
            {
                { "Full Control".ToLower(), "Full Control" },
                { "Hinzufügen und Bearbeiten".ToLower(), "Contribute" },
                { "Lesen".ToLower(), "Read" },
                { "Design".ToLower(), "Design" },
                { "Bearbeiten".ToLower(), "Edit" },
                { "Beitragen".ToLower(), "Contribute" }
            };

        /// <summary>Initializes a new instance of the <see cref="SetPermissionLevelAction"/> class.</summary>
        /// <param name="actionData">The action data.</param>
        /// <param name="runnerData">The runner data.</param>
        public SetPermissionLevelAction(SetPermissionLevelActionData actionData, zenririx.SPApps.Common.ServerActions.ActionsRunner.ExecuteActionsRunnerData runnerData)
            : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected override async Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            EnsureConnectorTrusted();

            // Results are read by input name. UserOrGroup and PermissionLevel are stored as
            // strings, SiteCollectionUrl keeps its raw object and is converted later, and
            // RemoveExistingPermissions is parsed into a bool by GetBooleanFromExpression.
            var evaluationResultModel = GetEvaluationResultModel(evaluationResults);
            var expressionEvaluation = new EvaluatedActionData();
            expressionEvaluation.UserOrGroup = evaluationResultModel["UserOrGroup"].EvaluationResult?.ToString();
            expressionEvaluation.SiteCollectionUrl = evaluationResultModel["SiteCollectionUrl"].EvaluationResult;
            var valueOrDefault = evaluationResultModel["PermissionLevel"].EvaluationResult?.ToString();
            expressionEvaluation.PermissionLevel = valueOrDefault;
            var boolFromExpression = GetBooleanFromExpression(evaluationResultModel["RemoveExistingPermissions"].EvaluationResult?.ToString());
            expressionEvaluation.RemoveExistingPermissions = boolFromExpression;
            _evaluatedData = expressionEvaluation;

            // Both checks run before any SharePoint call, so a missing user or level fails without
            // touching the site.
            if (!IsPropertySet(_evaluatedData.UserOrGroup))
                throw new Exception("Please enter at least one user or group.");
            if (!IsPropertySet(_evaluatedData.PermissionLevel))
                throw new Exception("Please enter a permission level.");
            // Any failure in SetActionPermissions is rewrapped with a hint about the rights
            // needed; the original message is appended and the original exception is kept as the
            // inner exception.
            try
            {
                await SetActionPermissions();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to set action permissions. Please verify that the user or service principal running the flow has FullControl permissions to the site collection you are attempting to alter. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Resolves the level in three steps. A name found in the translation table is looked up by
        /// its English name. Otherwise a value that parses as an integer, such as "42", is looked
        /// up by id. Otherwise the text itself is used as the name. If the provider returns null,
        /// an exception naming the input is thrown.
        /// </summary>
        private async Task<RoleDefinition> GetRoleDefinitionAsync(ClientContext context)
        {
            var rdp = new RoleDefinitionProvider(context);
            RoleDefinition roleDefinition1 = null;
            string key;
            int result;
            if (_commonRoleTranslitations.TryGetValue(_evaluatedData.PermissionLevel.ToLower(), out key))
                roleDefinition1 = await rdp.GetRoleDefinitionByNameAsync(key);
            else if (int.TryParse(_evaluatedData.PermissionLevel, out result))
                roleDefinition1 = await rdp.GetRoleDefinitionByIdAsync(result);
            else
                roleDefinition1 = await rdp.GetRoleDefinitionByNameAsync(_evaluatedData.PermissionLevel);
            if (roleDefinition1 == null)
                throw new Exception("Could not find role definition with name " + _evaluatedData.PermissionLevel + ".");
            return roleDefinition1;
        }

        /// <summary>
        /// Used for groups, since overload resolution picks the Group overload over the Principal
        /// one. The first round trip loads the principal's existing role assignment on the web.
        /// When RemoveExistingPermissions is set, its bindings are cleared before the new one is
        /// added, so the principal ends with only this level; otherwise the level is added
        /// alongside the ones it had. Update and the second round trip commit the change.
        /// </summary>
        private async Task AssignRoleDefinitionAsync(ClientContext siteContext, Group group, RoleDefinition roleDefinition)
        {
            var roleAssignment = siteContext.Web.RoleAssignments.GetByPrincipal(group);
            siteContext.Load(roleAssignment);
            await siteContext.ExecuteQueryRetryAsync();
            if (_evaluatedData.RemoveExistingPermissions)
                roleAssignment.RoleDefinitionBindings.RemoveAll();
            roleAssignment.RoleDefinitionBindings.Add(roleDefinition);
            roleAssignment.Update();
            await siteContext.ExecuteQueryRetryAsync();
        }

        /// <summary>
        /// Same steps as the group overload, applied to users.
        /// </summary>
        private async Task AssignRoleDefinitionAsync(
          ClientContext siteContext,
          Principal principal,
          RoleDefinition roleDefinition)
        {
            var roleAssignment = siteContext.Web.RoleAssignments.GetByPrincipal(principal);
            siteContext.Load(roleAssignment);
            await siteContext.ExecuteQueryRetryAsync();
            if (_evaluatedData.RemoveExistingPermissions)
                roleAssignment.RoleDefinitionBindings.RemoveAll();
            roleAssignment.RoleDefinitionBindings.Add(roleDefinition);
            roleAssignment.Update();
            await siteContext.ExecuteQueryRetryAsync();
        }

        private async Task SetActionPermissions()
        {
            var sharePointAppPermissionsData = new PermissionsOutput();
            sharePointAppPermissionsData.PermissionLevel = _evaluatedData.PermissionLevel;
            var groupUrl = _evaluatedData.SiteCollectionUrl?.ToString();
            if (!groupUrl.StartsWith("http"))
            {
                groupUrl = groupUrl.StartsWith("/") ? groupUrl : "/" + groupUrl;
                var uri = new Uri(ExecutionContext.AppPrincialContext.Url);
                groupUrl = "https://" + uri.Host + groupUrl;
            }
            ValidateSiteCollection(groupUrl);
            // The role definition and the user and group providers all work against this cloned
            // context, so the level is resolved on the target site rather than on the app
            // principal's own site.
            var siteContext = ExecutionContext.AppPrincialContext.Clone(groupUrl);
            var roleDefinition = await GetRoleDefinitionAsync(siteContext);
            var groupsProvider = new SiteGroupsProvider(siteContext);
            var usersProvider = new SiteUsersProvider(siteContext);
            var parseUsersOrGroupsAsync = await ParseUsersOrGroupsAsync(_evaluatedData.UserOrGroup, true, groupsProvider, usersProvider);
            var usersAndGroups = parseUsersOrGroupsAsync;
            var model = usersAndGroups;
            // The requested user emails and group names are recorded in the output before any
            // assignment runs.
            sharePointAppPermissionsData.Users = model.GetUserEmails().ToArray();
            sharePointAppPermissionsData.Groups = model.GetGroupNames().ToArray();
            // stringList1 collects failed users and stringList2 collects failed groups.
            var stringList1 = new List<string>();
            var stringList2 = new List<string>();
            // Each assignment is tried on its own. A failure is logged as a warning and recorded,
            // and the loop goes on with the next principal, so one bad entry does not stop the
            // rest.
            foreach (var group in model.Groups)
            {
                try
                {
                    await AssignRoleDefinitionAsync(siteContext, group, roleDefinition);
                }
                catch (Exception ex)
                {
                    stringList2.Add(group.LoginName);
                    WriteWarningToLogHistory("Failed to assign permissions to " + group.LoginName + " (group)", ex.Message);
                }
            }

            foreach (var principal in model.Users)
            {
                try
                {
                    await AssignRoleDefinitionAsync(siteContext, principal, roleDefinition);
                }
                catch (Exception ex)
                {
                    // A failed user is recorded by email when one is set, otherwise by login name.
                    var user = principal as User;
                    if (user.Email != null)
                        stringList1.Add(user.Email);
                    else
                        stringList1.Add(user.LoginName);
                    WriteWarningToLogHistory("Failed to assign permissions to " + principal.LoginName, ex.Message);
                }
            }

            sharePointAppPermissionsData.FailedGroups = stringList2.ToArray();
            sharePointAppPermissionsData.FailedUsers = stringList1.ToArray();
            // Published even when some or all assignments failed; consumers see which ones through
            // FailedUsers and FailedGroups.
            SetOutput(sharePointAppPermissionsData);
        }

        /// <summary>
        /// Shape of the result handed to SetOutput.
        /// </summary>
        private sealed class PermissionsOutput
        {
            public string PermissionLevel { get; set; }

            public string[] Users { get; set; }

            public string[] Groups { get; set; }

            public string[] FailedUsers { get; set; }

            public string[] FailedGroups { get; set; }
        }

        /// <summary>
        /// Evaluated values of the action's inputs for one execution.
        /// </summary>
        private sealed class EvaluatedActionData
        {
            public string UserOrGroup { get; set; }

            public object SiteCollectionUrl { get; set; }

            public string PermissionLevel { get; set; }

            public bool RemoveExistingPermissions { get; set; }
        }
    }
}
