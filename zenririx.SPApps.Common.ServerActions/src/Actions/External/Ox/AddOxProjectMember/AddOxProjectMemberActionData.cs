/*
 * Describes the configuration of the Ox add-member action as JSON-mapped expression strings. It
 * creates the action that runs it and reports every expression that must be evaluated first.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.External.Ox.AddOxProjectMember
{
    public class AddOxProjectMemberActionData : BaseActionData
    {
        /// <summary>
        /// Each JSON key equals its property name. The values are expression text, evaluated before
        /// the action reads them.
        /// </summary>
        [JsonProperty("ApiKey")]
        public string ApiKey { get; set; }

        [JsonProperty("CustomerId")]
        public string CustomerId { get; set; }

        [JsonProperty("ProjectId")]
        public string ProjectId { get; set; }

        [JsonProperty("UserEmail")]
        public string UserEmail { get; set; }

        [JsonProperty("UserName")]
        public string UserName { get; set; }

        [JsonProperty("UserPhone")]
        public string UserPhone { get; set; }

        [JsonProperty("UserRole")]
        public string UserRole { get; set; }

        /// <summary>
        /// Each call builds a new action that shares this data instance.
        /// </summary>
        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new AddOxProjectMemberAction(this, runnerData);
        }

        /// <summary>
        /// The seven settings are appended after the base models in a fixed order, and unset ones
        /// are included.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            var expressionModels = base.GetExpressionModels();
            expressionModels.Add(new(this.ApiKey));
            expressionModels.Add(new(this.CustomerId));
            expressionModels.Add(new(this.ProjectId));
            expressionModels.Add(new(this.UserEmail));
            expressionModels.Add(new(this.UserName));
            expressionModels.Add(new(this.UserPhone));
            expressionModels.Add(new(this.UserRole));
            return expressionModels;
        }
    }
}
