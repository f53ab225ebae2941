/*
 * Builds FieldInfo descriptions of SharePoint fields in two ways: from a client Field, reading
 * type-specific settings such as multiplicity and lookup target, or from only a column name and
 * type string, where those settings are unknown. Both switch on the type string; lookup and data
 * connector types produce LookupFieldInfo, and the others produce the base FieldInfo.
 */
using System;
using Microsoft.SharePoint.Client;
using zenririx.PartnerPortal.Shared.DataConnectorField;
using zenririx.PartnerPortal.Shared.DataConnectorField.DataConnection;
using Field = Microsoft.SharePoint.Client.Field;

namespace zenririx.SPApps.Common.ServerExpressions.FieldsInfo
{
    public class FieldsInfoProvider
    {
        public static FieldInfo CreateFromSPField(Field field)
        {
            string title = field.Title;
            string internalName = field.InternalName;
            string fieldType = field.TypeAsString;

            FieldInfo info = null;

            switch(fieldType)
            {
            case nameof(FieldType.User):
            case nameof(FieldType.UserMulti):
                // The cast gives typed access to AllowMultipleValues; no query is executed in this
                // method, so the field's properties are read as already loaded.
                FieldUser fieldUser = field.Context.CastTo<FieldUser>(field);
                info = new FieldInfo(internalName, fieldType, title)
                {
                    AllowMultiple = fieldUser.AllowMultipleValues
                };
                break;
            case nameof(FieldType.Lookup):
            case nameof(FieldType.LookupMulti):
                FieldLookup fieldLookup = field.Context.CastTo<FieldLookup>(field);
                info = new LookupFieldInfo(internalName, fieldType, title)
                {
                    AllowMultiple = fieldLookup.AllowMultipleValues,
                    LookupListId = fieldLookup.LookupList,
                    LookupWebId = fieldLookup.LookupWebId,
                    LookupField = fieldLookup.LookupField,
                    IsDependentLookup = fieldLookup.IsDependentLookup
                };
                break;
            // These type strings come from TypeAsString, which FieldsManager.PrepareFields sets
            // from the client side component properties.
            case DataConnectorFieldPropertiesProvider.AnySPListDataConnectorFieldTypeAsString:
            case DataConnectorFieldPropertiesProvider.AnySharePointSingleListDataConnectorFieldTypeAsString:
                DataConnectorFieldPropertiesProvider dataConnectorFieldPropertiesProvider = new DataConnectorFieldPropertiesProvider(field.ClientSideComponentProperties);
                // When the properties do not describe an any-list connection, info stays null and
                // null is returned.
                if(dataConnectorFieldPropertiesProvider.IsAnySPListDataConnector) 
                { 
                    AnySPListDataConection anySPListDataConection = dataConnectorFieldPropertiesProvider.ClientSideProperties.DataConnection as AnySPListDataConection;
                    // PopulateFromDataConnection returns the same object, so the chained call both
                    // fills the lookup target and yields the value stored in info; multiplicity
                    // comes from the connector's MultipleValues setting.
                    info = new LookupFieldInfo(internalName, fieldType, title)
                    {
                        Title = title,
                        InternalName = internalName,
                        FieldType = fieldType
                    }.PopulateFromDataConnection(anySPListDataConection, dataConnectorFieldPropertiesProvider.ClientSideProperties.MultipleValues);
                }
                break;
            case nameof(FieldType.MultiChoice):
                // Multi choice values are always treated as multiple, with no field setting
                // consulted.
                info = new FieldInfo(internalName, fieldType, title)
                {
                    AllowMultiple = true
                };
                break;
            default:
                info = new FieldInfo(internalName, fieldType, title);
                break;
            }
            return info;
        }

        public static FieldInfo CreateFromChangeLogColumn(string fieldName, string fieldType)
        {
            FieldInfo fieldInfo = null;
            switch(fieldType)
            {
            case nameof(FieldType.Lookup):
            case nameof(FieldType.LookupMulti):
            case DataConnectorFieldPropertiesProvider.AnySPListDataConnectorFieldTypeAsString:
            case DataConnectorFieldPropertiesProvider.AnySharePointSingleListDataConnectorFieldTypeAsString:
                // Without a live field the title is empty and the lookup target unknown, so list,
                // web and list URL are null and the web id is Guid.Empty. Multiplicity follows the
                // type string alone: LookupMulti and the any-list connector type give true, while
                // Lookup and the single-list connector type give false.
                fieldInfo = new LookupFieldInfo(fieldName, fieldType, string.Empty)
                {
                    AllowMultiple = fieldType == nameof(FieldType.LookupMulti) || fieldType == DataConnectorFieldPropertiesProvider.AnySPListDataConnectorFieldTypeAsString,
                    LookupListId = null,
                    LookupWebId = Guid.Empty,
                    LookupWeb = null,
                    LookupListUrl = null
                };
                break;
            case nameof(FieldType.User):
            case nameof(FieldType.UserMulti):
                // Only UserMulti counts as multiple here, whereas CreateFromSPField reads the
                // field's own setting.
                fieldInfo = new FieldInfo(fieldName, fieldType, string.Empty)
                {
                    AllowMultiple = fieldType == nameof(FieldType.UserMulti)
                };
                break;
            case nameof(FieldType.MultiChoice):
                fieldInfo = new FieldInfo(fieldName, fieldType, string.Empty)
                {
                    AllowMultiple = true
                };
                break;
            default:
                fieldInfo = new FieldInfo(fieldName, fieldType, string.Empty);
                break;
            }
            return fieldInfo;
        }
    }
}
