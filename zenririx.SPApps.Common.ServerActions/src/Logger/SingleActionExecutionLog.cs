/*
 * Mutable record of one action run: the action name, a LogType status, a message, start and end
 * times, and a nested Actions list. The constructor sets only the name. Until assigned, the status
 * holds LogType's default, both times are DateTime.MinValue and the message is null. No duration
 * or status is derived here; the caller sets them.
 */
using zenririx.Common.ServiceData.Diagnostics;
using System;
using System.Collections;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Logger
{
    public class SingleActionExecutionLog : ISingleActionExecutionLog
    {
        private string action;
        private LogType status;
        private string message;
        private DateTime start;
        private DateTime end;
        /// <summary>
        /// The list reference is fixed, but it is a non-generic IList backed by List&lt;object&gt;,
        /// so callers add entries of any type through the Actions getter.
        /// </summary>
        private readonly IList actions = new List<object>();
        public SingleActionExecutionLog(string actionName)
        {
            Action = actionName;
        }

        public string Action
        {
            get
            {
                return action;
            }

            set
            {
                action = value;
            }
        }

        public LogType Status
        {
            get
            {
                return status;
            }

            set
            {
                status = value;
            }
        }

        public string Message
        {
            get
            {
                return message;
            }

            set
            {
                message = value;
            }
        }

        public DateTime Start
        {
            get
            {
                return start;
            }

            set
            {
                start = value;
            }
        }

        /// <summary>
        /// Not checked against Start; ordering of the two times is left to whoever sets them.
        /// </summary>
        public DateTime End
        {
            get
            {
                return end;
            }

            set
            {
                end = value;
            }
        }

        public IList Actions
        {
            get
            {
                return actions;
            }
        }
    }
}
