/*
 * Settable record of one action's run: action name, status, message, start and end times, and a
 * list of nested entries. Only the constructor sets anything, and it sets just the action name.
 */
using zenririx.Common.ServiceData.Diagnostics;
using System;
using System.Collections;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Logger
{
    public class SingleActionExecutionLog : zenririx.SPApps.Common.ServerActions.ISingleActionExecutionLog
    {
        private string _action;
        /// <summary>
        /// Stays at LogType's default value until it is set.
        /// </summary>
        private LogType _status;
        private string _message;
        /// <summary>
        /// Start and End stay at DateTime.MinValue unless they are set.
        /// </summary>
        private DateTime _startDateTime;
        private DateTime _endDateTime;
        /// <summary>
        /// Created once and read-only; Actions has no setter, so callers add entries to this same
        /// list, and those entries can be objects of any type.
        /// </summary>
        readonly IList _actions = new List<object>();

        public SingleActionExecutionLog(string actionName)
        {
            Action = actionName;
        }

        public string Action
        {
            get
            {
                return _action;
            }
            set
            {
                _action = value;
            }
        }
        
        public LogType Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }
        
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }
        }
        
        public DateTime Start
        {
            get
            {
                return _startDateTime;
            }
            set
            {
                _startDateTime = value;
            }
        }
        
        public DateTime End
        {
            get
            {
                return _endDateTime;
            }
            set
            {
                _endDateTime = value;
            }
        }
        
        public IList Actions
        {
            get
            {
                return _actions;
            }
        }
    }    
}
