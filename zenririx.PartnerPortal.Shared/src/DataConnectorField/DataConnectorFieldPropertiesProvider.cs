/*
 * Turns a field's client-side component properties JSON into typed data connector settings.
 * ClientSideProperties parses the text once as the base props to learn the connection's source
 * type. It then parses it again as the matching subclass and caches the result.
 * IsZenririxDataConnector is only a text search, and IsAnySPListDataConnector and TypeAsStringProp
 * build on it and on the parsed props.
 */
using Newtonsoft.Json;
using System;
using zenririx.PartnerPortal.Shared.DataConnectorField.DataConnection;

namespace zenririx.PartnerPortal.Shared.DataConnectorField
{
    public class DataConnectorFieldPropertiesProvider
    {
        // The TypeAsStringProp values of a connector to any SharePoint list (019 reads them).
        public const string AnySPListDataConnectorFieldTypeAsString = "DataConnectorSPListMulti";
        public const string AnySharePointSingleListDataConnectorFieldTypeAsString = "DataConnectorSPList";

        private DataConnectorFieldProps _properties;
        private string _strProperties = "";

        public DataConnectorFieldPropertiesProvider(string clientSideComponentProperties)
        {
            _strProperties = clientSideComponentProperties;
        }

        public string TypeAsStringProp
        {
            get
            {
                // Example: an any-site SharePoint list connector with MultipleValues true gives
                // "DataConnectorSPListMulti" and with false gives "DataConnectorSPList", the two
                // constants above; other connectors give "DataConnector" or "DataConnectorMulti".
                var multiStr = this.ClientSideProperties.MultipleValues ? "Multi" : "";
                if (this.IsAnySPListDataConnector)
                    return $"DataConnectorSPList{multiStr}";
                else
                    return $"DataConnector{multiStr}";
            }
        }

        public DataConnectorFieldProps ClientSideProperties
        {
            get
            {
                // Parsed on first read only; _strProperties never changes after construction, so
                // the cache stays valid. Two passes are needed because the connection subclass is
                // known only after DataSourceType has been read.
                if (_properties == null)
                {
                    //Make sure nested DataConnection object is deserialized as proper type
                    var dataConnection = JsonConvert.DeserializeObject<DataConnectorFieldProps>(_strProperties).DataConnection;
                    var dataConTypeEnum = dataConnection?.DataSourceTypeEnum;
                    // Null only when the first pass produced no connection; unrecognized source
                    // types fall to the default branch and keep the base props.
                    if (dataConTypeEnum != null)
                    {
                        switch(dataConTypeEnum)
                        {
                        case DataSourceType.SharePointListAnySite:
                            _properties = JsonConvert.DeserializeObject<AnySPListDataConnectorFieldProps>(_strProperties);
                                break;
                        case DataSourceType.ExternalGraphConnector:
                            _properties = JsonConvert.DeserializeObject<ExternalGraphDataConnectorFieldProps>(_strProperties);
                            break;
                        default:
                            _properties = JsonConvert.DeserializeObject<DataConnectorFieldProps>(_strProperties);
                            break;
                        }
                    } else
                    {
                        _properties = JsonConvert.DeserializeObject<DataConnectorFieldProps>(_strProperties);
                    }
                }

                return _properties;

            }
        }

        public bool IsZenririxDataConnector
        {
            get
            {
                return IsZenririxDataConnectorField(_strProperties);
            }
        }

        public bool IsAnySPListDataConnector
        {
            get
            {

                // The text check runs first, so fields without the connector flag are never
                // parsed.
                return this.IsZenririxDataConnector && this.ClientSideProperties.DataConnection.DataSourceTypeEnum == DataSourceType.SharePointListAnySite;
            }
        }

        /// <summary>
        /// A plain text match on "ZenririxDataConnector":true. Any whitespace around the colon
        /// means the field is not recognized.
        /// </summary>
        public static bool IsZenririxDataConnectorField(string clientSideProps)
        {
            bool result = false;
            if (!string.IsNullOrEmpty(clientSideProps))
            {
                // Null or empty input is not a connector; the match may sit anywhere in the text,
                // at any nesting depth, in any letter case.
                result = !(-1 == clientSideProps.IndexOf("\"ZenririxDataConnector\":true", StringComparison.OrdinalIgnoreCase));
            }
            return result;
        }
    }
}
