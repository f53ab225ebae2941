using System;

namespace zenririx.SPNotifications.ActionsWebJob.Exceptions
{
    /// <summary>
    /// Exception thrown if a action wasn't permitted for next recalculation
    /// </summary>
    public class DisallowedActionRecalculationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DisallowedActionRecalculationException"/> class.
        /// </summary>
        public DisallowedActionRecalculationException()
            : base(GetMessage(string.Empty))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DisallowedActionRecalculationException"/> class.
        /// </summary>
        /// <param name="reason">Exception message about a reason</param>
        public DisallowedActionRecalculationException(string reason)
            :base(GetMessage(reason))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DisallowedActionRecalculationException"/> class.
        /// </summary>
        /// <param name="message">Exception message about a reason</param>
        /// <param name="innerException">Exception</param>
        public DisallowedActionRecalculationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// An empty or null reason gives the default message; otherwise the reason is prefixed, so
        /// "timeout" gives "Reason: timeout". The constructor that takes an inner exception uses
        /// its message unchanged.
        /// </summary>
        private static string GetMessage(string reason)
        {
            return !string.IsNullOrEmpty(reason) ? "Reason: " + reason : "Item was recalculated and will not be processed by this action";
        }
    }
}
