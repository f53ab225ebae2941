/*
 * Reports a failed action with its title and details, which are also folded into the message. Path
 * starts as just the failing title, and each AddToPath call puts a name in front. For example, a
 * failure in "Send", followed by AddToPath("Loop") and then AddToPath("Scope"), gives the path
 * Scope, Loop, Send.
 */
using System;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.ActionsRunner
{
    public class ActionExecutionException : Exception
    {
        string _failedActionTitle;
        string _details;

        List<string> _path;

        public ActionExecutionException(string failedActionTitle, string details, Exception innerException) : base("Action Runtime Exception: " + failedActionTitle + "; message: " + details, innerException)
        {
            FailedActionTitle = failedActionTitle;
            Details = details;

            Path = new List<string>() { failedActionTitle };
        }


        public string FailedActionTitle
        {
            get { return _failedActionTitle; }
            private set { _failedActionTitle = value; }
        }

        public string Details
        {
            get { return _details; }
            private set { _details = value; }
        }

        public List<string> Path
        {
            get { return _path; }
            private set { _path = value; }
        }

        public void AddToPath(string nodeName)
        {
            this.Path.Insert(0, nodeName);
        }
    }
}
