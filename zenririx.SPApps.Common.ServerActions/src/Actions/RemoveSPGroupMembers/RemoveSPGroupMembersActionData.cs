/*
 * Holds the serialized settings of the remove-group-members action. GetExecutor binds this data to
 * a new RemoveSPGroupMembersAction. GetExpressionModels adds Group, Members and SiteUrl to the
 * base list of expressions. SiteUrlType is not added and is parsed directly as a string.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.RemoveSPGroupMembers
{
    public class RemoveSPGroupMembersActionData : BaseActionData
    {
        [JsonProperty("Group")]
        public string Group { get; set; }

        [JsonProperty("Members")]
        public string Members { get; set; }

        [JsonProperty("SiteUrl")]
        public string SiteUrl { get; set; }

        /// <summary>
        /// Not an expression; compared against ListUrlType values to choose between the current
        /// site and a cloned context.
        /// </summary>
        [JsonProperty("SiteUrlType")]
        public string SiteUrlType { get; set; }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new RemoveSPGroupMembersAction(this, runnerData);
        }

        public override List<ExpressionModel> GetExpressionModels()
        {
            List<ExpressionModel> expressions = base.GetExpressionModels();

            expressions.Add(new ExpressionModel(Group));
            expressions.Add(new ExpressionModel(Members));
            expressions.Add(new ExpressionModel(SiteUrl));
            return expressions;
        }
    }
}
