/*
 * Field properties whose data connection is an AnySPListDataConection. The lazily created
 * connection comes from the overridden factory, and the shadowing property exposes it with that
 * type.
 */
using zenririx.PartnerPortal.Shared.Entities;
using zenririx.PartnerPortal.Shared.DataConnectorField.DataConnection;

namespace zenririx.PartnerPortal.Shared.DataConnectorField
{
    public class AnySPListDataConnectorFieldProps : DataConnectorFieldProps
    {
        public new AnySPListDataConection DataConnection
        {
            // `as` yields null when the base holds a connection of another type.
            get { return base.DataConnection as AnySPListDataConection; }
            set { base.DataConnection = value; }
        }

        protected override DataConnection.DataConnection CreateNewDataConnection()
        {
            return new AnySPListDataConection();
        }
    }
}
