namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.FieldsPlaceholders
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using zenririx.CSOM.Normalizers.FieldValues;

    /// <summary>
    /// The members LookupFieldPlaceHolder.cs calls that its file does not hold (written from its
    /// callers): the path of a lookup chain such as "City.Title" (the lookup field of the item,
    /// then the field to read in the looked-up list, and so on through further lookups), its
    /// terminal commands, the item query and the resolution of one looked-up value.
    /// </summary>
    public partial class LookupFieldPlaceHolder
    {
        /// <summary>Separates the parts of a lookup path: "City.Title".</summary>
        private static string pathSeparator = ".";

        /// <summary>Last part of a three-part path that counts the looked-up values: "Projects.Members.Count".</summary>
        private static string countComamnd = "Count";

        /// <summary>Last part of a three-part path that counts the looked-up lookup ids: "Projects.Members.CountLookupId".</summary>
        private static string countLookupIdComamnd = "CountLookupId";

        /// <summary>Last part of a three-part path whose result tells whether the looked-up values are empty (see GetLookupData).</summary>
        private static string formattedValue = "IsEmpty";

        /// <summary>
        /// The field to read in the list the current lookup points to: the part after the lookup
        /// field's own name ("Title" of "City.Title").
        /// </summary>
        private string GetFirstLookupFieldName(LookupFieldContext lookupContext)
        {
            var parts = lookupContext.GetValueText().Split(pathSeparator[0]);
            return parts.Length > 1 ? parts[1] : parts[0];
        }

        /// <summary>
        /// The query of one looked-up item by its id, with the field to read among its view fields.
        /// </summary>
        private static class CamlQueries
        {
            public const string PLACEHOLDER_FIELDS = "{Fields}";
            public const string PLACEHOLDER_VIEW = "{ViewAttributes}";
            public const string PLACEHOLDER_ROWLIMIT = "{RowLimit}";
            public const string PLACEHOLDER_FIELDREF = "{FieldRef}";
            public const string PLACEHOLDER_INDEX = "{QueryOptions}";
            public const string PLACEHOLDER_FOLDER = "{Folder}";
            public const string PLACEHOLDER_VALUE = "{Value}";
            public const string PLACEHOLDER_DATATYPE = "{DataType}";

            public const string BASIC_FIELDS = "<FieldRef Name='ID' /><FieldRef Name='Title' />";

            public static readonly QueryTemplate SimpleItemQuery = new QueryTemplate(
                "<View" + PLACEHOLDER_VIEW + "><ViewFields>" + PLACEHOLDER_FIELDS + "<FieldRef Name='" + PLACEHOLDER_FIELDREF + "' /></ViewFields>" +
                "<Query><Where><Eq><FieldRef Name='ID' /><Value Type='" + PLACEHOLDER_DATATYPE + "'>" + PLACEHOLDER_VALUE + "</Value></Eq></Where></Query>" +
                "<RowLimit>" + PLACEHOLDER_ROWLIMIT + "</RowLimit><QueryOptions>" + PLACEHOLDER_INDEX + PLACEHOLDER_FOLDER + "</QueryOptions></View>");

            public sealed class QueryTemplate
            {
                public QueryTemplate(string queryText)
                {
                    QueryText = queryText;
                }

                public string QueryText { get; }
            }
        }

        private sealed partial class ResolutionState
        {
            /// <summary>
            /// The values one looked-up item gives for the path: its field's text (as ToRaw gave it)
            /// turned back into the field's value, as the item's own placeholders read theirs; a
            /// multi value gives each of its entries. A count command gives the number of entries;
            /// a last part naming a property of the field's placeholder ("Manager.Email") gives
            /// that property of each entry.
            /// </summary>
            public IEnumerable<object> ResolveValues(string lookupField)
            {
                var value = ConverterFactory.GetFieldConverter(TargetField.TypeAsString, TargetField.InternalName, lookupField, FieldInternalName).Convert();
                var values = value is IEnumerable && !(value is string) ? ((IEnumerable)value).Cast<object>().ToList() : new List<object> { value };
                var lastPart = PathParts.LastOrDefault();

                if (IsLookupPath && lastPart == countComamnd)
                {
                    return new object[] { values.Count };
                }

                if (IsLookupPath && lastPart == countLookupIdComamnd)
                {
                    return new object[] { values.OfType<Microsoft.SharePoint.Client.FieldLookupValue>().Count(v => v.LookupId > 0) };
                }

                if (!IsLookupPath && PathParts.Count > 2 && !(values.FirstOrDefault() is Microsoft.SharePoint.Client.FieldLookupValue))
                {
                    var key = TargetField.InternalName + "_" + lastPart;
                    key = FieldsPlaceHoldersFactory.NormalizePlaceHolder(key) == TargetField.InternalName ? key : TargetField.InternalName;
                    return values.Select(v => Owner.ResolveNestedPlaceHolder(key, v, LookupInfo)).ToList();
                }

                return values;
            }
        }
    }
}
