/*
 * Pairs a SharePoint field with an untyped raw value.
 */
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerActions.Managers
{
    public class FieldRawValue
    {
        public Field Field { get; set; }
        public object Value { get; set; }
    }
}
