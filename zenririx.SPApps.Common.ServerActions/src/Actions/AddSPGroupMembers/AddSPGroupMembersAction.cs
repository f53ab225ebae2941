using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using zenririx.CSOM.Normalizers.FieldValues;
using zenririx.PartnerPortal.Shared.ServerUtilities;
using zenririx.SPApps.Common.Components.ServerComponents;
using zenririx.SPApps.Common.ServerActions.ActionResult;
using zenririx.SPApps.Common.ServerActions.Actions.Permissions.Common;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerActions.Validators;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities;
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerActions.Actions.AddSPGroupMembers
{
    public class AddSPGroupMembersAction : BaseAction
    {
        public AddSPGroupMembersAction(AddSPGroupMembersActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected AddSPGroupMembersActionData ActionData { get; set; }

        protected override async Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var evaluationResultModel = GetEvaluationResultModel(evaluationResults);

            var actionDataModel = ParseActionData(evaluationResultModel);

            // A missing or unrecognized SiteUrlType falls back to NONE, which keeps the app
            // principal context of the current site.
            var siteUrlType = StringEnum.Parse(ActionData.SiteUrlType?.ToString(), ListUrlType.NONE);

            var clientContext = ExecutionContext.AppPrincialContext;
            // Only a site URL type other than current or none switches to a cloned context for the
            // given site URL.
            if (siteUrlType != ListUrlType.CURRENT_SITE_URL_TYPE && siteUrlType != ListUrlType.NONE)
            {
                clientContext = clientContext.Clone(actionDataModel.SiteUrl);
            }
            try
            {
                // Any failure, including a missing group or user, is rethrown with a fixed prefix
                // and keeps the original as the inner exception.
                await AddMembers(clientContext, actionDataModel);
            }
            catch (Exception ex)
            {
                throw new Exception("The group member cannot be added.\n" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Parses the evaluation result model and returns a model containing the action's parameters.
        /// </summary>
        /// <param name="evaluationResultModel">The evaluation result model.</param>
        private AddSPGroupMembersActionDataModel ParseActionData(Dictionary<string, ExpressionEvaluationResult> evaluationResultModel)
        {
            // The indexer throws if the evaluated results lack the group, site URL or members key,
            // so all three must be registered as expressions.
            var group = evaluationResultModel[AddSPGroupMembersActionData.GROUP_PARAMETER_KEY].EvaluationResult?.ToString();
            var siteUrl = GetAbsoluteSiteUrl(evaluationResultModel[AddSPGroupMembersActionData.SITE_URL_PARAMETER_KEY].EvaluationResult?.ToString());
            var result = new AddSPGroupMembersActionDataModel
            {
                Group = group,
                SiteUrl = siteUrl,
            };
            // The group is required, while an empty site URL falls back to the current web.
            if (!IsPropertySet(result.Group))
            {
                throw new Exception("The group is missing in the parameter");
            }

            // Members are normalized as user field values before validation, so invalid entries
            // stop the action before any group lookup.
            var membersValidationResult = ParseValues(evaluationResultModel[AddSPGroupMembersActionData.MEMBERS_PARAMETER_KEY].EvaluationResult, FieldUserValueNormalizer.Normalize);
            if (!membersValidationResult.IsValid)
            {
                throw new Exception("The argument \"Members\" is invalid. " + membersValidationResult.ErrorMessage);
            }

            result.Members = membersValidationResult.Values;
            return result;
        }

        /// <summary>
        /// Add the specified members in the specified group.
        /// </summary>
        /// <param name="clientContext">The client context of the site that contains the group.</param>
        /// <param name="actionData">The action parameters.</param>
        private async Task AddMembers(ClientContext clientContext, AddSPGroupMembersActionDataModel actionData)
        {
            var groupsProvider = new SiteGroupsProvider(clientContext);
            Group group;

            // Get group according to group input is ID or group name.
            if (int.TryParse(actionData.Group, out var groupId))
            {
                group = await groupsProvider.GetGroupByIdAsync(groupId);
            }
            else
            {
                group = await groupsProvider.GetGroupByNameAsync(actionData.Group);
            }
            
            // If there was not found any groups based on the specified group.
            if (group == null)
            {
                throw new Exception("The group cannot be found: " + actionData.Group);
            }

            var addedMembers = new List<string>();

            // Members are handled one by one. If one fails, the earlier ones stay in the group and
            // no output is set.
            foreach (var member in actionData.Members)
            {
                // EnsureUser must succeed before the user is added to the group. It is tried up to
                // 10 times with a 500 interval.
                await RetryUtility.ExecuteWithRetryOrThrowErrorAsync(async () =>
                {
                    var user = clientContext.Web.EnsureUser(member);
                    clientContext.Load(user);
                    await clientContext.ExecuteQueryRetryAsync();
                }, 10, 500);
                
                // Add the user to the group
                clientContext.Web.AddUserToGroup(group.Id, member);
                // The output lists every member that went through this loop, in input order,
                // including duplicates.
                addedMembers.Add(member);
            }

            // Output exposes the resolved group title and the added member names to later actions.
            var output = new
            {
                GroupTitle = group.Title,
                AddedMembers = addedMembers.ToArray()
            };
            SetOutput(output);
        }

        /// <summary>
        /// Returns the absolute URL of the specified site, or the current web URL when no site is specified.
        /// </summary>
        /// <param name="siteUrl">The absolute or relative site URL.</param>
        private string GetAbsoluteSiteUrl(string siteUrl)
        {
            // Null or empty input means the group lives on the current web.
            if (string.IsNullOrEmpty(siteUrl))
            {
                return ExecutionContext.WebUrl;
            }

            // Relative URLs are resolved against the current web URL.
            return UrlUtility.EnsureMakeAbsoluteUrl(siteUrl, ExecutionContext.WebUrl);
        }
    }

    /// <summary>
    /// Action parameters model.
    /// </summary>
    internal class AddSPGroupMembersActionDataModel
    {
        /// <summary>
        /// The identifier or the title of the group where the member(s) should be added.
        /// </summary>
        public string Group { get; set; }

        /// <summary>
        /// List of users that should be added to the group.
        /// </summary>
        public List<string> Members { get; set; }
        
        /// <summary>
        /// The URL of the parent site of the specified group.
        /// </summary>
        public string SiteUrl { get; set; }
    }
}
