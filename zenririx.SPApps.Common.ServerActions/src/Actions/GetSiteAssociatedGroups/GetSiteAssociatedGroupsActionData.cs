/*
 * Defines the configuration of the associated-groups action, read from JSON as SiteUrl and
 * SiteUrlType, and the id-and-title record of a SharePoint group that the action returns.
 * GetExecutor turns this data into its action, and GetExpressionModels adds SiteUrl to the
 * expressions the base class reports.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerAPI.Sharepoint;
using zenririx.SPApps.Common.ServerAPI.Authentication.Security;
using zenririx.PartnerPortal.Connectors.Rest;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;

using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.GetSiteAssociatedGroups
{
    public class GetSiteAssociatedGroupsActionData : BaseActionData
    {
        private string siteUrl;

        [JsonProperty("SiteUrl")]
        public string SiteUrl
        {
            get
            {
                return siteUrl;
            }
            set
            {
                siteUrl = value;
            }
        }

        /// <summary>
        /// Chooses between the current site and a site named by an expression; the action parses it
        /// as ListUrlType.
        /// </summary>
        private string siteUrlType;

        [JsonProperty("SiteUrlType")]
        public string SiteUrlType
        {
            get
            {
                return siteUrlType;
            }
            set
            {
                siteUrlType = value;
            }
        }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new GetSiteAssociatedGroupsAction(this, runnerData);
        }

        /// <summary>
        /// Extends the list built by the base class rather than replacing it, so base expressions
        /// are kept and SiteUrl is appended last.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            List<ExpressionModel> expressionModels = base.GetExpressionModels();
            expressionModels.Add(new ExpressionModel(SiteUrl));
            return expressionModels;
        }
    }

    internal class SPGroupData
    {
        private int id;
        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        private string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// Copies Id and Title, the two properties the action loads before calling this
        /// constructor.
        /// </summary>
        public SPGroupData(Group group)
        {
            Id = group.Id;
            Name = group.Title;
        }
    }
}
