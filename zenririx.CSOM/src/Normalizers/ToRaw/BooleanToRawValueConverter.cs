/*
 * Converts a nullable Boolean field value with the base formatting, so true gives "True" and null
 * gives an empty string.
 */
namespace zenririx.CSOM.Normalizers.ToRaw
{
    using Microsoft.SharePoint.Client;
    using System;

    [SPFieldValueType("Boolean")]
    public class BooleanToRawValueConverter : BaseToRawValueConverter<Boolean?>
    {
        public BooleanToRawValueConverter(Boolean? value) : base(value)
        { }
    }
}
