using System;

namespace zenririx.Common.Queue.Exceptions
{
    /// <summary>
    /// Thrown when a received queue message is empty or cannot be read as a queue message; such a
    /// message is logged and not queued again.
    /// </summary>
    [Serializable]
    public class WrongMessageException : Exception
    {
        public WrongMessageException() : base("The queue message is empty.")
        {
        }

        /// <param name="message">The raw message that could not be read</param>
        public WrongMessageException(string message) : base("The queue message cannot be read: " + message)
        {
        }
    }
}
