/*
 * Exception for a recalculation that is not allowed. The reason constructors prefix the reason
 * with a resource message, and the two-argument constructor takes its message as is.
 */
using System;
using zenririx.SPNotifications.Common;

namespace zenririx.SPNotifications.ActionsWebJob.Exceptions
{
    public class DisallowedActionRecalculationException : Exception
    {
        public DisallowedActionRecalculationException() : base(GetMessage(string.Empty))
        {

        }

        public DisallowedActionRecalculationException(string reason) : base(GetMessage(reason))
        {

        }

        public DisallowedActionRecalculationException(string message, Exception innerException)
            : base(message, innerException)
        {

        }

        /// <summary>
        /// Example: "x" gives the prefix message followed by "x"; a null or empty reason gives the
        /// default message.
        /// </summary>
        private static string GetMessage(string reason)
        {
            if (!string.IsNullOrEmpty(reason))
            {
                return Resources.ActionsWebJobResource.DisallowedActionRecalculationExceptionMessage + reason;
            }
            return Resources.ActionsWebJobResource.DisallowedActionRecalculationExceptionDefaultMessage;
        }
    }
}
