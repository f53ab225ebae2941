/*
 * Carries the four string settings of the property bag value action, filled from JSON under the
 * names SiteUrl, PropertyKey, PropertyValue and IndexValue. GetExecutor turns these settings into
 * an AddPropertyBagValueAction bound to the runner data, and GetExpressionModels hands each
 * setting to the expression layer as its own ExpressionModel.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.AddPropertyBagValue
{
    public class AddPropertyBagValueActionData : BaseActionData
    {
        private string _siteUrl;

        private string _propertyKey;
        
        private string _propertyValue;

        private string _indexValue;
        
        [JsonProperty("SiteUrl")]
        public string SiteUrl
        {
            get => _siteUrl;
            set => _siteUrl = value;
        }

        [JsonProperty("PropertyKey")]
        public string PropertyKey
        {
            get => _propertyKey;
            set => _propertyKey = value;
        }

        [JsonProperty("PropertyValue")]
        public string PropertyValue
        {
            get => _propertyValue;
            set => _propertyValue = value;
        }

        [JsonProperty("IndexValue")]
        public string IndexValue
        {
            get => _indexValue;
            set => _indexValue = value;
        }
        
        /// <summary>
        /// The new action receives this very instance, so the settings it reads are the ones filled
        /// from JSON.
        /// </summary>
        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new AddPropertyBagValueAction(this, runnerData);
        }

        public override List<ExpressionModel> GetExpressionModels()
        {
            // Starts from the base class's list and appends one model per setting, in the order
            // SiteUrl, PropertyKey, PropertyValue, IndexValue.
            var expressions = base.GetExpressionModels();
            
            expressions.Add(new ExpressionModel(SiteUrl));
            expressions.Add(new ExpressionModel(PropertyKey));
            expressions.Add(new ExpressionModel(PropertyValue));
            expressions.Add(new ExpressionModel(IndexValue));
            
            return expressions;
        }
    }
}
