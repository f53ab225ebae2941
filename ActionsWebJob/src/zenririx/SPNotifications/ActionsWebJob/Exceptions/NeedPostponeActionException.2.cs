/*
 * Exception with the three standard constructors and no extra state, so callers can tell it apart
 * only by its type.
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
