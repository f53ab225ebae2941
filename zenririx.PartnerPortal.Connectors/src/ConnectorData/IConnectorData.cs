namespace zenririx.PartnerPortal.Connectors.ConnectorData
{
    /// <summary>
    /// Interface that is used to serialize/deserialize connector payload data in the form of string.
    /// </summary>
    public interface IConnectorData
    {
        /// <summary>
        /// Serializes the connector data to the string.
        /// </summary>
        /// <returns>Serialized connector payload data.</returns>
        string Serialize();
    }
}
