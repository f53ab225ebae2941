using System;

namespace zenririx.Common.Queue.Exceptions
{
    /// <summary>
    /// Thrown by a message handler when the message data does not lead to a configuration it can
    /// work on (e.g. the configuration named by the data no longer exists).
    /// </summary>
    [Serializable]
    public class WrongWebHookDataException : Exception
    {
        public WrongWebHookDataException(string message) : base(message)
        {
        }
    }
}
