/*
 * Holds one field's internal name, type string, title and multiple-values flag in plain read-write
 * properties; the placeholder factories match FieldType to choose which placeholder or definition
 * to build, and use Title with InternalName for its label.
 */
namespace zenririx.SPApps.Common.ServerExpressions.FieldsInfo
{
    /// <summary>
    /// Describes a list field by internal name, type string and title; AllowMultiple starts false.
    /// </summary>
    public class FieldInfo : IMultipleValuesInfo
    {
        private string title;
        private string fieldType;
        private string internalName;
        private bool allowMultiple;

        /// <summary>
        /// Title defaults to empty, so a field "Amount" described without one gets the definition
        /// label " - Amount".
        /// </summary>
        public FieldInfo(string internalName, string fieldType, string title = "")
        {
            Title = title;
            FieldType = fieldType;
            InternalName = internalName;
            AllowMultiple = false;
        }

        /// <summary>
        /// Describes a list field as FieldsInfoProvider does, from the loaded field.
        /// </summary>
        public FieldInfo(Microsoft.SharePoint.Client.Field field) : this(field.InternalName, field.TypeAsString, field.Title)
        {
        }

        public string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                this.title = value;
            }
        }

        /// <summary>
        /// Matched with exact, case-sensitive string comparison against the lookup type names and
        /// SPFieldValueType strings; any other spelling falls back to the generic placeholder.
        /// </summary>
        public string FieldType
        {
            get
            {
                return this.fieldType;
            }

            set
            {
                this.fieldType = value;
            }
        }

        public string InternalName
        {
            get
            {
                return this.internalName;
            }

            set
            {
                this.internalName = value;
            }
        }

        /// <summary>
        /// Both constructors leave this false, so only a later assignment makes it true.
        /// </summary>
        public bool AllowMultiple
        {
            get
            {
                return this.allowMultiple;
            }

            set
            {
                this.allowMultiple = value;
            }
        }
    }
}
