/*
 * Carries the raw folder path and color expressions for the set-folder-color action, each
 * serialized under its own property name.
 */
using Newtonsoft.Json;
using zenririx.Common.ServiceData.Actions;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.SetFolderColor
{
    public class SetFolderColorActionData : BaseActionData
    {
        [JsonProperty(nameof(FolderServerRelativeUrl))]
        public string FolderServerRelativeUrl { get; set; }
        [JsonProperty(nameof(Color))]
        public string Color { get; set; }
       /// <summary>
       /// Each call creates a new executor bound to this data.
       /// </summary>
       public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new SetFolderColorAction(this, runnerData);
        }

        /// <summary>
        /// Appends the path and then the color to the base expressions; the executor reads their
        /// results under the names FolderServerRelativeUrl and Color.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            var expressions =  base.GetExpressionModels();
            expressions.Add(new ExpressionModel(this.FolderServerRelativeUrl));
            expressions.Add(new ExpressionModel(this.Color));
            return expressions;
        }
    }
}
