/*
 * Field properties whose data connection is an ExternalGraphDataConection. The overridden factory
 * creates that type lazily, and the shadowing property exposes it with that type.
 */
using zenririx.PartnerPortal.Shared.Entities;
using zenririx.PartnerPortal.Shared.DataConnectorField.DataConnection;

namespace zenririx.PartnerPortal.Shared.DataConnectorField
{
    public class ExternalGraphDataConnectorFieldProps : DataConnectorFieldProps
    {
        public new ExternalGraphDataConection DataConnection
        {
            // `as` yields null when the base holds a connection of another type.
            get { return base.DataConnection as ExternalGraphDataConection; }
            set { base.DataConnection = value; }
        }

        protected override DataConnection.DataConnection CreateNewDataConnection()
        {
            return new ExternalGraphDataConection();
        }
    }
}
