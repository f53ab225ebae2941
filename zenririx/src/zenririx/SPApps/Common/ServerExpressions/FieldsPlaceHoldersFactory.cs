/*
 * Creates placeholder contexts for field placeholders, choosing the context class from the field's
 * type. The constructor uses reflection to find every PlaceHolderContext subclass in this type's
 * assembly and maps each type string declared by its SPFieldValueTypeAttribute to that class.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.Normalizers;
using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FieldInfo = zenririx.SPApps.Common.ServerExpressions.FieldsInfo.FieldInfo;

namespace zenririx.SPApps.Common.ServerExpressions
{
    public partial class FieldsPlaceHoldersFactory : IPlaceHoldersFactory
    {
        private Dictionary<string, FieldInfo> fieldTypesMap;
        private Dictionary<string, Type> fieldPlaceHoldersTypes;

        public FieldsPlaceHoldersFactory(Dictionary<string, FieldInfo> fieldTypesMap)
        {
            this.fieldTypesMap = fieldTypesMap;
            var types = GetType().Assembly.GetTypes().Where((t) => t.IsSubclassOf(typeof(PlaceHolderContext)));
            // A class with several attributes gets several keys, and two classes declaring the
            // same type string make ToDictionary throw.
            this.fieldPlaceHoldersTypes = types.SelectMany((t) => ExtractAttributes(t).Select((attr) => new { attribute = attr.FieldTypeString, type = t })).ToDictionary((placeHolder) => placeHolder.attribute, (plc) => plc.type);
        }

        private static List<SPFieldValueTypeAttribute> ExtractAttributes(Type t)
        {
            return t.GetCustomAttributes<SPFieldValueTypeAttribute>().ToList();
        }

        public bool CanCreatePlaceHolder(string placeholder)
        {
            return this.fieldTypesMap.ContainsKey(NormalizePlaceHolder(placeholder));
        }

        public PlaceHolderContext CreatePlaceHolder(string placeholder)
        {
            FieldInfo info;
            string innernalName = NormalizePlaceHolder(placeholder);
            if(fieldTypesMap.ContainsKey(innernalName))
            {
                info = fieldTypesMap[innernalName];
                if(this.fieldPlaceHoldersTypes.ContainsKey(info.FieldType))
                {
                    // The chosen class needs a constructor taking the raw placeholder string and
                    // the FieldInfo; the normalized name is only used as the map key.
                    return Activator.CreateInstance(fieldPlaceHoldersTypes[info.FieldType], placeholder, info) as PlaceHolderContext;
                }
                else
                {
                    return new FieldPlaceHolderContext(placeholder, info);
                }
            }
            // Names not in the field map still get a plain context instead of null.
            return new PlaceHolderContext(placeholder);
        }
    }
}
