namespace zenririx.Common.ServerData.HubMessages
{
    /// <summary>
    /// Names of the hub methods the message clients call and are called by.
    /// </summary>
    public static class HubMessageMethodNames
    {
        /// <summary>
        /// Called by the hub on a receiving client with each message; clients subscribe in lower case.
        /// </summary>
        public const string RecieveMessageResolve = "Recieve";

        /// <summary>
        /// Asks the hub for the identifier of the calling connection.
        /// </summary>
        public const string RequestMessageChannelIdentifier = "GetClientIdentifier";

        /// <summary>
        /// Sends a message to the connection with the given identifier.
        /// </summary>
        public const string SendMessage = "Send";
    }
}
