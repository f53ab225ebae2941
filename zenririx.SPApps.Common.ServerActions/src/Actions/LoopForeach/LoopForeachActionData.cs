/*
 * Describes a loop action: an IteratingArray expression and a list of nested action data to run
 * for each element. Only IteratingArray is added to the inherited expression models; the nested
 * actions contribute none here.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.LoopForeach
{
    using zenririx.SPApps.Common.ServerActions.Actions;
    using zenririx.SPApps.Common.ServerActions.ActionsRunner;
    using zenririx.SPApps.Common.ServerExpressions;
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class LoopForeachActionData : BaseActionData
    {
        private string iteratingArray;
        private List<BaseActionData> actions;

        public LoopForeachActionData()
        {
        }

        public override System.Collections.Generic.List<ExpressionModel> GetExpressionModels()
        {
            System.Collections.Generic.List<ExpressionModel> expressionModels = base.GetExpressionModels();
            expressionModels.Add(new ExpressionModel(this.IteratingArray));
            return expressionModels;
        }

        [JsonProperty("IteratingArray")]
        public string IteratingArray
        {
            get => 
                this.iteratingArray;
            set => 
                this.iteratingArray = value;
        }

        /// <summary>
        /// Has no JsonProperty attribute, unlike IteratingArray, so Json.NET binds it under its own
        /// property name.
        /// </summary>
        public List<BaseActionData> Actions
        {
            get => 
                this.actions;
            set => 
                this.actions = value;
        }
    }
}
