/*
 * Removes users from a SharePoint site group through CSOM. ExecuteActionAsync turns the evaluated
 * expressions into parameters, picks the app-principal context or a clone of it for a named site
 * URL, and then calls RemoveSPGroupMembersAsync. That method resolves the group by numeric id or
 * by name, loads its users, matches each requested member, queues the removals and commits them in
 * one batch. Members not found in the group are logged as a warning rather than failing the
 * action, and the group title becomes the action output.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using zenririx.CSOM.Normalizers.FieldValues;
using zenririx.PartnerPortal.Shared.MessageConstants;
using zenririx.SPApps.Common.ServerActions.Actions.Permissions.Common;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerActions.Helpers;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.RemoveSPGroupMembers
{
    public partial class RemoveSPGroupMembersAction : BaseAction
    {
        #region constructors

        public RemoveSPGroupMembersAction(RemoveSPGroupMembersActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }
        #endregion

        #region properties
        /// <summary>
        /// Typed copy of the action data, so SiteUrlType can be read as this action's own data
        /// type.
        /// </summary>
        protected RemoveSPGroupMembersActionData ActionData { get; set; }

        /// <summary>
        /// Set by ExecuteActionAsync before RemoveSPGroupMembersAsync reads it, so the removal step
        /// must not run before parsing.
        /// </summary>
        private RemoveSPGroupMembersParameters parameters;
        #endregion

        #region action methods
        protected override async Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var evaluationModel = GetEvaluationResultModel(evaluationResults);

            // parse parameter values
            parameters = ParseParameters(evaluationModel);

            // get enum parameter values
            var siteUrlTypeEnum = StringEnum.Parse(ActionData.SiteUrlType?.ToString(), ListUrlType.NONE);

            // execution clientcontext
            var spClientContext = this.ExecutionContext.AppPrincialContext;

            // check if site type is Named Site URL
            if ((siteUrlTypeEnum != ListUrlType.NONE) && (siteUrlTypeEnum != ListUrlType.CURRENT_SITE_URL_TYPE))
            {
                // validate site exists
                this.ValidateSiteCollection(parameters.SiteUrl);

                // specify site context
                spClientContext = this.ExecutionContext.AppPrincialContext.Clone(parameters.SiteUrl);
            }

            // Only the removal step is wrapped, so parsing and site validation errors surface
            // without the "Failed to remove users." prefix.
            try
            {
                await RemoveSPGroupMembersAsync(spClientContext);
            }
            catch(Exception e) {
                throw new Exception("Failed to remove users. " + e.Message, e);
            }
        }

        #endregion

        #region action outputs
        /// <summary>
        /// Output shape passed to SetOutput, carrying the resolved group's title.
        /// </summary>
        internal class RemoveSPGroupMembersOutputs
        {
            public string GroupName { get; set; }
        }
        #endregion

        #region parameters
        /// <summary>
        /// Parsed values for one execution, filled by ParseParameters.
        /// </summary>
        private sealed class RemoveSPGroupMembersParameters
        {
            public List<string> Members { get; set; }

            public string Group { get; set; }

            public string SiteUrl { get; set; }
        }
        #endregion

        #region helper methods
        private RemoveSPGroupMembersParameters ParseParameters(Dictionary<string, ExpressionEvaluationResult> evalModel)
        {
            var parameters = new RemoveSPGroupMembersParameters();

            parameters.Group = evalModel[GroupKey].EvaluationResult?.ToString();
            parameters.SiteUrl = ParseSiteUrl(evalModel[SiteUrlKey].EvaluationResult?.ToString());

            // Group is checked before Members are parsed, so a missing group fails first even when
            // the member expression is also invalid.
            if (!IsPropertySet(parameters.Group))
            {
                throw new Exception(CommonErrors.MissingGroupParameterValue);
            }
            else
            {
                // Members are reduced to claim-prefixed user ids; any parse error aborts with the
                // expression's error message appended.
                ParseResult result = ParseValues(evalModel[MembersKey].EvaluationResult, (RawUserData u) => u.UserIdPrefixedWithClaimType);
                if (!result.IsValid)
                {
                    throw new Exception(CommonErrors.ValidateTheExpressionForValue + result.ErrorMessage);
                }
                parameters.Members = result.Values;
            }

            return parameters;
        }

        private string ParseSiteUrl(string value)
        {
            // An empty value falls back to the current web URL; otherwise the value is resolved
            // against ExecutionContext.WebUrl.
            return !string.IsNullOrEmpty(value) ? UrlUtility.EnsureMakeAbsoluteUrl(value, ExecutionContext.WebUrl) : ExecutionContext.WebUrl;
        }

        /// <summary>
        /// Matches on email or full login name, ignoring case, and otherwise on the login name's
        /// part after the last '|'.
        /// </summary>
        private static bool IsSameUser(User user, string value)
        {
            if (string.Equals(user.Email, value, StringComparison.OrdinalIgnoreCase) || string.Equals(user.LoginName, value, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            string logOnName = user.LoginName ?? string.Empty;
            int separatorIndex = logOnName.LastIndexOf('|');

            // For example, login "i:0#.f|membership|user1" matches the value "user1"; a login with
            // no '|' only matches by full name or email.
            return separatorIndex >= 0 && string.Equals(logOnName.Substring(separatorIndex + 1), value, StringComparison.OrdinalIgnoreCase);
        }

        private async Task RemoveSPGroupMembersAsync(ClientContext ctx)
        {
            var provider = new SiteGroupsProvider(ctx);
            Group group = null;
            // A purely numeric Group value is always treated as an id, so a group whose name is
            // only digits is looked up by id, not by name.
            if (int.TryParse(parameters.Group, out int groupId))
            {
                group = await provider.GetGroupByIdAsync(groupId);
            }
            else
            {
                group = await provider.GetGroupByNameAsync(parameters.Group);
            }

            if (group == null)
            {
                throw new Exception("Failed to find site group " + parameters.Group);
            }

            // Load group with users
            var groupUsers = ctx.LoadQuery(
                group.Users.Include(
                    u => u.Id,
                    u => u.LoginName,
                    u => u.Email
                )
            );
            // One round trip loads Id, LoginName and Email for every group user; the matching
            // below works on this in-memory result.
            await ctx.ExecuteQueryRetryAsync();

            var missingMembers = new List<string>();
            // Tracks queued ids so two member values that resolve to the same user, such as an
            // email and a login name, queue only one removal.
            var usersRemoved = new HashSet<int>();
            foreach (string member in parameters.Members)
            {
                // The first group user that matches wins.
                User user = groupUsers.FirstOrDefault((User u) => IsSameUser(u, member));
                if (user == null)
                {
                    missingMembers.Add(member);
                }
                else if (usersRemoved.Add(user.Id))
                {
                    group.Users.RemoveById(user.Id);
                }
            }

            // Skips the second round trip when nothing was queued.
            if (usersRemoved.Count > 0)
            {
                await ctx.ExecuteQueryRetryAsync();
            }

            if (missingMembers.Count > 0)
            {
                // Unmatched members are reported together as a warning; the action still succeeds.
                this.WriteWarningToLogHistory($"Group '{group.Title}' does not contain: {string.Join(", ", missingMembers)}", string.Empty);
            }

            var actionOutput = new RemoveSPGroupMembersOutputs()
            {
                GroupName = group.Title
            };
            this.SetOutput(actionOutput);
        }
        #endregion
    }
}
