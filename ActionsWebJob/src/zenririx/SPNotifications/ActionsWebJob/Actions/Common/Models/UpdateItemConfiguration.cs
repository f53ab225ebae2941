/*
 * Settings for updating one item's field: the field name, a version-increment flag and two value
 * converters.
 */
using zenririx.CSOM.Normalizers;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models
{
    public class UpdateItemConfiguration
    {
        internal UpdateItemConfiguration()
        {
            // By default the item's version is not incremented.
            this.IncrementItemVersion = false;
        }

        public string FieldName { get; set; }

        public bool IncrementItemVersion { get; set; }

        public ISPFieldValueConverter Converter { get; set; }

        public ISPFieldValueConverter OriginalConverter { get; set; }
    }
}
