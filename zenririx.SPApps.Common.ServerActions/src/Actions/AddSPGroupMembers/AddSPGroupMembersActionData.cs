/*
 * Holds the JSON settings of the action that adds users to a SharePoint group, and creates that
 * action. Group, Members and SiteUrl are handed out as expressions, and the action looks up their
 * evaluated results by the three key constants. SiteUrlType stays out of the expressions and is
 * read raw.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.AddSPGroupMembers
{
    public class AddSPGroupMembersActionData : BaseActionData
    {
        private string _group;
        
        private string _members;

        private string _siteUrl;
        
        private string _siteUrlType;

        // The keys under which the action reads its evaluated settings: their JSON names.
        public const string GROUP_PARAMETER_KEY = "Group";
        public const string MEMBERS_PARAMETER_KEY = "Members";
        public const string SITE_URL_PARAMETER_KEY = "SiteUrl";

        /// <summary>
        /// This is either a numeric group ID or a group name. The action tries int.TryParse first,
        /// so "12" is looked up as ID 12 and "Owners" is looked up by name.
        /// </summary>
        [JsonProperty("Group")]
        public string Group { 
            get => _group;
            set => _group = value;
        }

        [JsonProperty("Members")]
        public string Members { 
            get => _members;
            set => _members = value;
        }
        
        [JsonProperty("SiteUrl")]
        public string SiteUrl {
            get => _siteUrl;
            set => _siteUrl = value;
        } 

        /// <summary>
        /// The action parses this with StringEnum.Parse and falls back to ListUrlType.NONE. Only a
        /// type other than NONE and CURRENT_SITE_URL_TYPE makes it clone its client context for
        /// SiteUrl.
        /// </summary>
        [JsonProperty("SiteUrlType")]
        public string SiteUrlType {
            get => _siteUrlType;
            set => _siteUrlType = value;
        }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new AddSPGroupMembersAction(this, runnerData);
        }

        public override List<ExpressionModel> GetExpressionModels()
        {
            var expressions = base.GetExpressionModels();

            expressions.Add(new ExpressionModel(Group));
            expressions.Add(new ExpressionModel(Members));
            expressions.Add(new ExpressionModel(SiteUrl));

            return expressions;
        }
    }
}
