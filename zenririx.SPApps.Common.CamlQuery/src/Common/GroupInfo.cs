/*
 * Describes one grouping level: the field grouped on, its sort direction as text, display flags
 * and the grouped value, filled either through the four-argument constructor or the settable
 * properties.
 */
namespace zenririx.SPApps.Common.CamlQuery.Common
{
    /// <summary>
    /// Holds a group value and whether that group is shown expanded.
    /// </summary>
    public class GroupInfo
    {
        public GroupInfo()
        {
        }

        /// <summary>
        /// Copies each argument into its matching property; Group is not set here and stays null
        /// until assigned.
        /// </summary>
        public GroupInfo(string fieldName, string ascending, bool expanded, bool showUnrenderedGroup)
        {
            FieldName = fieldName;
            Ascending = ascending;
            Expanded = expanded;
            ShowUnrenderedGroup = showUnrenderedGroup;
        }

        public string FieldName { get; set; }

        /// <summary>
        /// Held as a string rather than a bool, so whatever text the caller passes is stored
        /// unchanged.
        /// </summary>
        public string Ascending { get; set; }

        public bool ShowUnrenderedGroup { get; set; }

        #region Property Expanded

        public bool Expanded { get; set; }

        #endregion
        #region Property Group

        public object Group { get; set; }

        #endregion
    }
}
