/*
 * Reads the owner, member and visitor groups associated with a SharePoint site and stores their
 * ids and titles as the action's output. ExecuteActionAsync picks the site: the runner's current
 * web, unless SiteUrlType names another type, in which case the URL comes from the evaluated
 * expression results and a cloned app-principal context is opened for it.
 * LoadAssociatedGroupsAsync first checks that the site can be loaded, then loads each group in
 * turn and passes all three to SetOutput. The siteState field holds the chosen URL so the
 * not-found and warning messages can name it; it is replaced on each execution.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerAPI.Sharepoint;
using zenririx.SPApps.Common.ServerAPI.Authentication.Security;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq.Expressions;

using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerActions.Common;

using System.Net;
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.GetSiteAssociatedGroups
{
    public class GetSiteAssociatedGroupsAction : BaseAction
    {
        private GetSiteAssociatedGroupsActionData actionData;
        /// <summary>
        /// Set at the start of each ExecuteActionAsync call and read by the error and warning
        /// messages of the helpers it calls.
        /// </summary>
        private SiteState siteState;
        public GetSiteAssociatedGroupsAction(GetSiteAssociatedGroupsActionData actionData, ExecuteActionsRunnerData runnerData)
            : base(actionData, runnerData)
        {
            this.ActionData = actionData;
        }
        protected GetSiteAssociatedGroupsActionData ActionData
        {
            get
            {
                return actionData;
            }
            set
            {
                actionData = value;
            }
        }
        protected async override Task ExecuteActionAsync(Microsoft.SharePoint.Client.ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var context = GetEvaluationResultModel(evaluationResults);

            // With ListUrlType.NONE given as the default, both NONE and CURRENT_SITE_URL_TYPE
            // select the runner's own web.
            var listUrlType = StringEnum.Parse<ListUrlType>(ActionData.SiteUrlType, ListUrlType.NONE);
            bool useCurrentSiteUrl = (listUrlType == ListUrlType.NONE || listUrlType == ListUrlType.CURRENT_SITE_URL_TYPE);

            var clientContext = ExecutionContext.AppPrincialContext;
            siteState = new SiteState();
            siteState.siteUrl = ExecutionContext.WebUrl;
            if (!useCurrentSiteUrl)
            {
                // The URL is read from the evaluation result under LIST_FILTER_SCOPE_PREFIX with
                // leading and trailing slashes trimmed; a null result short-circuits the whole
                // chain to null and is rejected below.
                string siteUrl = context[GeneralScopePrefix.LIST_FILTER_SCOPE_PREFIX].EvaluationResult?.ToString().Trim('/');
                if (string.IsNullOrEmpty(siteUrl))
                {
                    throw new Exception("The site url cannot be null or empty");
                }
                // A value that does not begin with the current host URL is taken as relative to the
                // host. For example, "sites/team" becomes the host URL joined with "sites/team".
                if (!siteUrl.StartsWith(UrlUtility.GetHostUrl(ExecutionContext.WebUrl)))
                {
                    siteUrl = UrlUtility.CombineUrl(UrlUtility.GetHostUrl(ExecutionContext.WebUrl), siteUrl);
                }
                siteState.siteUrl = siteUrl;
                // The clone is bound to the other site, so the Web loaded later is that site's web
                // rather than the runner's.
                clientContext = ExecutionContext.AppPrincialContext.Clone(siteUrl, null);
            }
            try
            {
                await LoadAssociatedGroupsAsync(clientContext);
            }
            catch (SiteNotFoundException)
            {
                // A missing site is rethrown unchanged so its message stays readable; any other
                // failure is wrapped, keeping the original as the inner exception.
                throw;
            }
            catch (Exception ex)
            {
                throw new Exception("Inner exception:" + ex.Message, ex);
            }
        }
        private async Task LoadAssociatedGroupsAsync(Microsoft.SharePoint.Client.ClientContext clientContext)
        {
            // A site that cannot be reached stops the action here, before any group is loaded,
            // whereas group failures below only produce warnings.
            await EnsureSiteExistsAsync(clientContext);
            var outputs = new GetSiteAssociatedGroupsOutputs();
            // Each group is loaded in its own round trip; a null from LoadGroupAsync leaves that
            // output property null while the others are still filled.
            outputs.Owners = await LoadGroupAsync(clientContext, clientContext.Web.AssociatedOwnerGroup, "Owners");
            outputs.Members = await LoadGroupAsync(clientContext, clientContext.Web.AssociatedMemberGroup, "Members");
            outputs.Visitors = await LoadGroupAsync(clientContext, clientContext.Web.AssociatedVisitorGroup, "Visitors");
            SetOutput(outputs);
        }
        private async Task EnsureSiteExistsAsync(Microsoft.SharePoint.Client.ClientContext clientContext)
        {
            // Only Id and Title are requested; the load serves as a probe of the site, and the
            // values are not used afterwards.
            clientContext.Load(clientContext.Web, x => x.Id, x => x.Title);
            try
            {
                // A 404 anywhere in the exception chain becomes SiteNotFoundException; any other
                // error propagates unchanged.
                await clientContext.ExecuteQueryRetryAsync();
            }
            catch (Exception err) when (IsNotFoundException(err))
            {
                throw new SiteNotFoundException("Cannot found site by url: " + siteState.siteUrl);
            }
        }
        private static bool IsNotFoundException(Exception exception)
        {
            // Walks the InnerException chain, so a 404 WebException wrapped inside other
            // exceptions is still recognised.
            for (Exception cursor = exception; cursor != null; cursor = cursor.InnerException)
            {
                var webException = cursor as WebException;
                var response = webException?.Response as HttpWebResponse;
                if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Marker type that lets ExecuteActionAsync tell a missing site apart from other errors.
        /// </summary>
        private sealed class SiteNotFoundException : Exception
        {
            public SiteNotFoundException(string message) : base(message)
            {

            }
        }

        /// <summary>
        /// Returns the group's id and title, or null after writing a warning if the load fails;
        /// defaultName only labels that warning.
        /// </summary>
        private async Task<SPGroupData> LoadGroupAsync(ClientContext clientContext, Microsoft.SharePoint.Client.Group group, string defaultName)
        {
            try
            {
                clientContext.Load(group, x => x.Id, x => x.Title);
                await clientContext.ExecuteQueryRetryAsync();
                return new SPGroupData(group);
            }
            catch (Exception err)
            {
                WriteWarningToLogHistory("Error while getting group with default name: " + defaultName + " on site " + siteState.siteUrl + ", error message:", err.Message);
                return null;
            }
        }

        /// <summary>
        /// Object passed to SetOutput; each property is null when its group could not be loaded.
        /// </summary>
        internal class GetSiteAssociatedGroupsOutputs
        {
            private SPGroupData owners;
            public SPGroupData Owners
            {
                get
                {
                    return owners;
                }
                set
                {
                    owners = value;
                }
            }
            private SPGroupData members;
            public SPGroupData Members
            {
                get
                {
                    return members;
                }
                set
                {
                    members = value;
                }
            }
            private SPGroupData visitors;
            public SPGroupData Visitors
            {
                get
                {
                    return visitors;
                }
                set
                {
                    visitors = value;
                }
            }
        }

        /// <summary>
        /// Holds the site URL chosen for the current execution, for use in messages.
        /// </summary>
        private sealed class SiteState
        {
            public string siteUrl;
        }
    }
}
