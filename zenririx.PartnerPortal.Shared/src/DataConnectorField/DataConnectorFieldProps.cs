using zenririx.PartnerPortal.Shared.Entities;
using zenririx.PartnerPortal.Shared.DataConnectorField.DataConnection;

namespace zenririx.PartnerPortal.Shared.DataConnectorField
{
    /// <summary>
    /// Base class for the JSON object stored in the custom component props property of field custom formattin for data connector fields.
    /// </summary>
    public class DataConnectorFieldProps
    {
        public bool ZenririxDataConnector { get; set; }
        public bool MultipleValues { get; set; }
        public bool DisplayAsText { get; set; }

        /// <summary>
        /// Never read as null: the getter creates a connection of the subclass type on first
        /// access.
        /// </summary>
        private DataConnection.DataConnection _dataConnection;

        /// <summary>
        /// The abstract data connection object that can be of many different types. E.g AnySPListDataConection or ExternalGraphDataConection
        /// </summary>
        public virtual DataConnection.DataConnection DataConnection
        {
            get
            {
                // Assigning null resets the connection, and the next read creates a new default
                // one.
                if(_dataConnection == null)
                {
                    _dataConnection = CreateNewDataConnection();                    
                }
                return _dataConnection;
            }
            set
            {
                _dataConnection = value;
            }
        }

        /// <summary>
        /// Subclasses override this so the default connection matches their own DataConnection
        /// type.
        /// </summary>
        protected virtual DataConnection.DataConnection CreateNewDataConnection()
        {
            return new DataConnection.DataConnection();
        }

    }
}
