/*
 * Serializable settings for the create-folder action, with JSON names for the target folder and
 * content type id. GetExecutor builds a CreateFolderAction from these settings, and
 * GetExpressionModels adds the target folder expression to the inherited ones.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.CreateFolder
{
    public class CreateFolderActionData : ListActionData
    {
        public CreateFolderActionData()
        {

        }

        [JsonProperty("TargetFolder")]
        public string TargetFolder { get; set; }

        /// <summary>
        /// Not added to the expression models here; the action reads the content type id from the
        /// evaluated model under the content type field name.
        /// </summary>
        [JsonProperty("ContentTypeId")]
        public string ContentTypeId { get; set; }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new CreateFolderAction(this, runnerData);
        }

        public override List<ExpressionModel> GetExpressionModels()
        {
            List<ExpressionModel> models = base.GetExpressionModels();

            models.Add(new ExpressionModel(this.TargetFolder));

            return models;
        }
    }
}
