/*
 * Carries the settings of a send-mail step as deserialised from JSON and connects them to
 * expression evaluation and to SendMailAction. The address, subject and body strings are handed
 * out as expression models for evaluation. SendAsText is a plain bool that the action reads
 * directly.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.SendMail
{
    public class SendMailActionData : BaseActionData
    {
        #region Fields

        private string _from;
        private string _to;
        private string _cc;
        private string _bcc;
        private string _subject;
        private string _body;
        /// <summary>
        /// When true, the action escapes the body to text instead of rewriting its relative URLs.
        /// </summary>
        private bool _sendAsText;

        #endregion

        #region Constructors

        public SendMailActionData()
        {

        }

        #endregion

        #region Properties

        [JsonProperty("From")]
        public string From
        {
            get { return _from; }
            set { _from = value; }
        }

        [JsonProperty("To")]
        public string To
        {
            get { return _to; }
            set { _to = value; }
        }

        [JsonProperty("CC")]
        public string CC
        {
            get { return _cc; }
            set { _cc = value; }
        }

        [JsonProperty("BCC")]
        public string BCC
        {
            get { return _bcc; }
            set { _bcc = value; }
        }

        [JsonProperty("Subject")]
        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        [JsonProperty("Body")]
        public string Body
        {
            get { return _body; }
            set { _body = value; }
        }

        [JsonProperty("SendAsText")]
        public bool SendAsText
        {
            get { return _sendAsText; }
            set { _sendAsText = value; }
        }
        #endregion

        #region Methods


        /// <summary>
        /// SendMailAction keeps this instance, so SendAsText is read from it at run time.
        /// </summary>
        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new SendMailAction(this, runnerData);
        }

        /// <summary>
        /// Appends the six text fields after the base models, in the order From, To, CC, BCC,
        /// Subject, Body. SendMailAction reads their results by property name. SendAsText is not a
        /// string and is left out.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            var expressionModels = base.GetExpressionModels();

            expressionModels.Add(new ExpressionModel(From));
            expressionModels.Add(new ExpressionModel(To));
            expressionModels.Add(new ExpressionModel(CC));
            expressionModels.Add(new ExpressionModel(BCC));
            expressionModels.Add(new ExpressionModel(Subject));
            expressionModels.Add(new ExpressionModel(Body));

            return expressionModels;
        }

        #endregion
    }
}
