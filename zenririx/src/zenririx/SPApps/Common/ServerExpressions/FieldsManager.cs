/*
 * Rewrites the type string of data connector fields so later code can recognize them by type.
 */
using Microsoft.SharePoint.Client;
using zenririx.PartnerPortal.Shared.DataConnectorField;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerExpressions
{
    public class FieldsManager
    {
        public FieldsManager()
        {
        }

        public List<Field> PrepareFields(List<Field> fields)
        {
            foreach(var field in fields)
            {
                if(DataConnectorFieldPropertiesProvider.IsZenririxDataConnectorField(field.ClientSideComponentProperties))
                {
                    var dataConnectorFieldProvider = new DataConnectorFieldPropertiesProvider(field.ClientSideComponentProperties);
                    // Changes the Field objects in place; the returned list is the same instance
                    // the caller passed.
                    field.TypeAsString = dataConnectorFieldProvider.TypeAsStringProp;
                }
            }
            return fields;
        }
    }
}
