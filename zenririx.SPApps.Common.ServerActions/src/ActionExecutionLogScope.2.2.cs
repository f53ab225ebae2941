/*
 * Turns an action log into a lazy sequence of text lines: an error line naming the action comes
 * first, then each single-action log's messages, with each line copied to Text as it is yielded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using zenririx.Common.ServiceData.Diagnostics;

namespace zenririx.SPApps.Common.ServerActions
{
    public partial class ActionExecutionLogScope : ExecutionLogScopeBase
    {
        #region Public Methods
        public override IEnumerator<string> GetEnumerator()
        {
            if (this.Value.Status == LogType.Error && !String.IsNullOrEmpty(this.Value.Message))
            {
                this.Text = this.Value.Action + ": " + this.Value.Message;
                yield return Text;
            }

            foreach (string msg in Value.Actions.OfType<ISingleActionExecutionLog>().SelectMany(action => action.GetMessages()))
            {
                this.Text = msg;

                yield return Text;
            }

            // Runs only when enumeration continues past the last message, so stopping early leaves
            // the tree unfinalized.
            FinalizeMessageTree();
        }
        #endregion
    }
}
