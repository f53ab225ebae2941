/*
 * Holds the configuration of the send-mail action as read from JSON, with each setting kept as an
 * expression string. GetExpressionModels hands those expressions to the runner for evaluation, and
 * GetExecutor builds the SendMailV2Action that consumes the results. SendAsText and
 * SaveToSentItems are plain flags that are read directly rather than evaluated.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.SendMailV2
{
    public class SendMailV2ActionData : BaseActionData
    {
        // The names under which SendMailV2Action reads the evaluated settings: their JSON names. FromField names
        // the attachments (the action reads the attachments and its "file sender" warning under it).
        public const string ToField = "To", ReplyToField = "ReplyTo", CCField = "CC", BCCField = "BCC";
        public const string SubjectField = "Subject", BodyField = "Body", FallbackField = "Fallback", FromField = "Attachments";

        /// <summary>
        /// These JsonProperty names must match the keys of the stored action configuration, or the
        /// setting deserializes as null.
        /// </summary>
        [JsonProperty("To")]
        public string To { get; set; }

        [JsonProperty("ReplyTo")]
        public string ReplyTo { get; set; }

        [JsonProperty("CC")]
        public string CC { get; set; }

        [JsonProperty("BCC")]
        public string BCC { get; set; }

        [JsonProperty("Subject")]
        public string Subject { get; set; }

        [JsonProperty("Body")]
        public string Body { get; set; }

        [JsonProperty("SendAsText")]
        public bool SendAsText { get; set; }

        [JsonProperty("Attachments")]
        public string Attachments { get; set; }

        [JsonProperty("SaveToSentItems")]
        public bool SaveToSentItems { get; set; }

        [JsonProperty("Fallback")]
        public string Fallback { get; set; }

        /// <summary>
        /// Each call builds a new SendMailV2Action over this same data object and the given runner
        /// data.
        /// </summary>
        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new SendMailV2Action(this, runnerData);
        }

        /// <summary>
        /// Appends one ExpressionModel per expression setting to the base list, in the order To,
        /// ReplyTo, CC, BCC, Subject, Body, Attachments, Fallback. The two bool flags are not
        /// expressions and are left out.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            var list = base.GetExpressionModels();
            list.Add(new ExpressionModel(To));
            list.Add(new ExpressionModel(ReplyTo));
            list.Add(new ExpressionModel(CC));
            list.Add(new ExpressionModel(BCC));
            list.Add(new ExpressionModel(Subject));
            list.Add(new ExpressionModel(Body));
            list.Add(new ExpressionModel(Attachments));
            list.Add(new ExpressionModel(Fallback));
            return list;
        }

    }
}
