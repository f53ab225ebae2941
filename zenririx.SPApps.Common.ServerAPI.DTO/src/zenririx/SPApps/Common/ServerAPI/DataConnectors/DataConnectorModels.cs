namespace zenririx.SPApps.Common.ServerAPI.DataConnectors
{

    /// <summary>
    /// External Data Connection Model
    /// </summary>
    public class DataConnectionModel
    {

        /// <summary>
        /// Data Connection JSON
        /// </summary>
        public string DataConnectionJSON {
            // The connection is held as a raw JSON string, and nothing here parses or checks its
            // content.
            get;set;
        }

    }

    /// <summary>
    /// External Data Connection Data Model
    /// </summary>
    public class DataLookupFieldRefModel
    {

        /// <summary>
        /// Datasource Reference
        /// </summary>
        public DataLookupFieldReferenceInfo FieldInfo
        {
            // Either part of this model may be null, since neither is set on construction.
            get; set;
        }

        /// <summary>
        /// External Data Connection Configuration Model
        /// </summary>
        public DataConnectionModel DataConnectionModel
        {
            get; set;
        }
    }

    /// <summary>
    /// External Data Connection Data Model
    /// </summary>
    public class DataLookupFieldReferenceInfo
    {

        /// <summary>
        /// Tenant Url
        /// </summary>
        public string TenantUrl
        {
            get; set;
        }

        /// <summary>
        /// Lookup List ID
        /// </summary>
        public System.Guid ListId
        {
            get; set;
        }

        /// <summary>
        /// Kept beside ListId, and nothing here keeps the two in step.
        /// </summary>
        public string ListUrl
        { get; set; }

        /// <summary>
        /// Lookup List Field Site Column Id.
        /// </summary>
        public System.Guid FieldId
        {
            // Guid.Empty when not set, so the field can then be found only by FieldName.
            get; set;
        }

        /// <summary>
        /// Lookup List Field InternalName
        /// </summary>
        public string FieldName
        {
            get; set;
        }

        /// <summary>
        /// Lookup List Field Title
        /// </summary>
        public string FieldTitle
        {
            get; set;
        }
    }



}
