/*
 * Turns a field's internal name into a placeholder definition, using field infos keyed by internal
 * name and the context's prefix and accelerator flags. Lookup and data connector fields become
 * lookup definitions carrying their target list and web when the grid view accelerator is
 * requested. Every other known field, and lookups in other contexts, become executable
 * definitions, and an unknown name yields null.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.PartnerPortal.Shared.DataConnectorField;
using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace zenririx.SPApps.Common.ServerExpressions
{
    public class FieldsPlaceHoldersDefinitionsFactory
    {
        Dictionary<string, FieldInfo> fieldTypesMap;
        PlaceHolderContextData contextData;

        public FieldsPlaceHoldersDefinitionsFactory(Dictionary<string, FieldInfo> fieldTypesMap, PlaceHolderContextData contextData)
        {
            this.fieldTypesMap = fieldTypesMap;
            this.contextData = contextData;
        }

        public PlaceholderDefinition CreatePlaceHolderDefinition(string internalName)
        {
            PlaceholderDefinition definition = null;
            // Exact key match; a name absent from the map returns null without throwing.
            if(this.fieldTypesMap.TryGetValue(internalName, out FieldInfo fi))
            {
                string fieldType = fi.FieldType;
                if(fieldType == nameof(FieldType.Lookup) || fieldType == nameof(FieldType.LookupMulti)
                    || fieldType == DataConnectorFieldPropertiesProvider.AnySharePointSingleListDataConnectorFieldTypeAsString
                    || fieldType == DataConnectorFieldPropertiesProvider.AnySPListDataConnectorFieldTypeAsString
                    )
                {
                    // Holds whenever AcceleratorsToUseIn includes GridView, alone or with other
                    // flags.
                    if(contextData.AcceleratorsToUseIn.HasFlag(ExpressionAcceleratorType.GridView))
                    {
                        // For these types FieldsInfoProvider creates LookupFieldInfo instances,
                        // which this cast relies on.
                        LookupFieldInfo lookup = fi as LookupFieldInfo;
                        // The label joins title and internal name, for example Price - UnitPrice;
                        // the source entry records the field type and internal name.
                        definition = new LookupPlaceholderDefinition(lookup.Title + " - " + lookup.InternalName)
                        {
                            Literal = ConvertFieldNameToCode(fi.InternalName),
                            ListId = lookup.LookupListId,
                            WebId = lookup.LookupWebId,
                            WebUrl = lookup.LookupWeb,
                            IsDataConnector = lookup.IsDataConnector,
                            IsDependentLookup = lookup.IsDependentLookup,
                            Data = new Dictionary<string, Dictionary<string, object>>() { { "source", new Dictionary<string, object>() { { "type", lookup.FieldType }, { "name", lookup.InternalName } } } }
                        };
                    }
                }
                // Reached both for non-lookup fields and for lookups outside the grid view
                // accelerator.
                if(definition == null)
                {
                    definition = new ExecutablePlaceHolderDefinition(fi.Title + " - " + fi.InternalName)
                    {
                        Literal = ConvertFieldNameToCode(fi.InternalName)
                    };
                    definition.Data = new Dictionary<string, Dictionary<string, object>>() { { "source", new Dictionary<string, object>() { { "type", fi.FieldType }, { "name", fi.InternalName } } } };
                }
            }
            return definition;
        }

        private string ConvertFieldNameToCode(string s)
        {
            // A null or empty prefix adds nothing; otherwise it is joined with a hyphen, so prefix
            // p and field Title give the start marker, p-Title and the end marker.
            var prefix = !String.IsNullOrEmpty(this.contextData.Prefix) ?  this.contextData.Prefix + "-" : string.Empty;
            return $"{ PlaceHolderConsts.PlaceHolderStart }{ prefix }{s}{ PlaceHolderConsts.PlaceHolderEnd }";
        }
    }
}
