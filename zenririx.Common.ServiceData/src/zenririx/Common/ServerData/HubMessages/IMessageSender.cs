namespace zenririx.Common.ServerData.HubMessages
{
    /// <summary>
    /// SignalR message sender's interface.
    /// </summary>
    public interface IMessageSender
    {
        /// <summary>
        /// Sends synchronous message to SignalR socket.
        /// </summary>
        /// <param name="message">Message content.</param>
        /// <param name="identifier">Individual SignalR message's socket identifier.</param>
        void Send(string message, string identifier);
    }
}
