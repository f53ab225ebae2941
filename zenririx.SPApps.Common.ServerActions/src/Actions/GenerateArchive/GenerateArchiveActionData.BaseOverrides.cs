/*
 * Supplies the archive action's executor and the expressions its data needs evaluated. The
 * expression list starts from the base class's models, then gets each source's list URL and item
 * ID text in source order, then the target file name.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateArchive
{
    public partial class GenerateArchiveActionData
    {
        [JsonProperty("TargetFileName")]
        public string TargetFileName { get; set; }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new GenerateArchiveAction(this, runnerData);
        }

        public override List<ExpressionModel> GetExpressionModels()
        {
            var models = base.GetExpressionModels();

            // A null Sources list adds no source models. The file name model is still appended
            // unconditionally, even when TargetFileName is null.
            if(Sources != null)
            {
                foreach(var source in Sources)
                {
                    models.Add(new ExpressionModel(source.ListUrl));
                    models.Add(new ExpressionModel(source.ListItemIds));
                }
            }

            models.Add(new ExpressionModel(TargetFileName));

            return models;
        }
    }
}
