/*
 * Exception with the standard constructors, named for an action that has to be postponed.
 */
using System;

namespace zenririx.SPNotifications.ActionsWebJob.Exceptions
{
    public class NeedPostponeActionException : Exception
    {
        public NeedPostponeActionException()
        {

        }

        public NeedPostponeActionException(string message) : base(message)
        {
        }

        public NeedPostponeActionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
