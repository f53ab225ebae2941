/*
 * Pairs a SharePoint field with the value converter used for it, exposing the field's internal
 * name.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.Normalizers;

namespace zenririx.SPApps.Common.ServerActions.Managers
{
    public class FieldConverter
    {
        public Field Field { get; set; }
        public ISPFieldValueConverter ValueConverter { get; set; }

        /// <summary>
        /// Reads through Field, so Field must be set before this is used.
        /// </summary>
        public string FieldInternalName => Field.InternalName;
    }
}
