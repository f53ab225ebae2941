/*
 * Holds the settings of one configured action as read from JSON. It offers the condition as
 * expressions to evaluate and maps its type text to ActionTypes. Subclasses can return the
 * executor that runs it, while this base class returns none.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions
{
    public class BaseActionData
    {
        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("Condition")]
        public string Condition { get; set; }

        [JsonProperty("ActionType")]
        public string Type { get; set; }

        /// <summary>
        /// With DefaultValueHandling.Ignore, a false value is left out when written, and a missing
        /// value reads as false.
        /// </summary>
        [JsonProperty("Disabled", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool Disabled { get; set; }

        [JsonProperty("InternalName", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string InternalName { get; set; }

        /// <summary>
        /// Not read from or written to JSON, so any value comes from code and not from the stored
        /// text.
        /// </summary>
        [JsonIgnore]
        public int Id { get; set; }

        /// <summary>
        /// Kind of the stored flow entry; the runner executes the entries of kind "Action".
        /// </summary>
        [JsonProperty("type", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string type { get; set; }

        /// <summary>
        /// Returns null here, and subclasses that can run override it to build their executor from
        /// the runner data.
        /// </summary>
        public virtual BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return null;
        }
        /// <summary>
        /// A missing value is evaluated as an empty text.
        /// </summary>
        protected string PrepareValueAsString(string value)
        {
            return value == null ? string.Empty : value;
        }

        /// <summary>
        /// Subclasses may override this to add their own expressions. A null or empty Condition
        /// adds nothing, so the list can be empty.
        /// </summary>
        public virtual List<ExpressionModel> GetExpressionModels()
        {
            List<ExpressionModel> expressionModels = new List<ExpressionModel>();
            if (!string.IsNullOrEmpty(Condition))
            {
                expressionModels.Add(new ExpressionModel(Condition));
            }
            return expressionModels;
        }

        /// <summary>
        /// Turns the ActionType text into the ActionTypes enum through EnumUtil.
        /// </summary>
        public ActionTypes GetActionType()
        {
            return EnumUtil.ParseEnum<ActionTypes>(Type);
        }
    }
}
