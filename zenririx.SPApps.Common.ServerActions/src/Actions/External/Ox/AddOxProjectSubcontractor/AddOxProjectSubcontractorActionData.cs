/*
 * Carries the configured, unevaluated text of each field for the add-subcontractor action, read
 * from JSON under the listed property names. GetExecutor builds the matching
 * AddOxProjectSubcontractorAction around this data. GetExpressionModels extends the base
 * expression list with one ExpressionModel per field, so every field can be evaluated before the
 * action reads the results.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.External.Ox.AddOxProjectSubcontractor
{
    public class AddOxProjectSubcontractorActionData : BaseActionData
    {
        [JsonProperty("ApiKey")]
        public string ApiKey { get; set; }

        [JsonProperty("CustomerId")]
        public string CustomerId { get; set; }

        [JsonProperty("ProjectId")]
        public string ProjectId { get; set; }

        [JsonProperty("Email")]
        public string Email { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Phone")]
        public string Phone { get; set; }

        [JsonProperty("Crew")]
        public string Crew { get; set; }

        [JsonProperty("Salutation")]
        public string Salutation { get; set; }

        [JsonProperty("Contract")]
        public string Contract { get; set; }

        [JsonProperty("Area")]
        public string Area { get; set; }

        [JsonProperty("Address")]
        public string Address { get; set; }

        [JsonProperty("ContactPerson")]
        public string ContactPerson { get; set; }
             
        /// <summary>
        /// Each call returns a new action instance that holds this data object and the given runner
        /// data.
        /// </summary>
        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new AddOxProjectSubcontractorAction(this, runnerData);
        }

        public override List<ExpressionModel> GetExpressionModels()
        {
            // The list starts with the base expressions, followed by the twelve fields, which the
            // action later reads back through its placeholder constants.
            var expressions = base.GetExpressionModels();

            expressions.Add(new ExpressionModel(ApiKey));
            expressions.Add(new ExpressionModel(CustomerId));
            expressions.Add(new ExpressionModel(ProjectId));
            expressions.Add(new ExpressionModel(Email));
            expressions.Add(new ExpressionModel(Name));
            expressions.Add(new ExpressionModel(Phone));
            expressions.Add(new ExpressionModel(Crew));
            expressions.Add(new ExpressionModel(Address));
            expressions.Add(new ExpressionModel(Area));
            expressions.Add(new ExpressionModel(Salutation));
            expressions.Add(new ExpressionModel(Contract));
            expressions.Add(new ExpressionModel(ContactPerson));




            return expressions;
        }
        
    }
}
