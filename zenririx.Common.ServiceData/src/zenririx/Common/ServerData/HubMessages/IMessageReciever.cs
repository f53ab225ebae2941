namespace zenririx.Common.ServerData.HubMessages
{
    /// <summary>
    /// SignalR message recieve's handler.
    /// </summary>
    public interface IMessageReciever
    {
        /// <summary>
        /// SignalR message recieve's handler interface.
        /// </summary>
        /// <param name="message">SignalR message content.</param>
        void Recieve(string message);    
    }
}
