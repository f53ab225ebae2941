/*
 * Base for converters that turn a typed field value into text without any server request.
 * PrepareData reports that nothing was queued, and Convert formats with the invariant culture,
 * giving an empty string for null.
 */
namespace zenririx.CSOM.Normalizers.ToRaw
{
    using Microsoft.SharePoint.Client;
    using System;
    using System.Globalization;

    public class BaseToRawValueConverter<TValue> : SPFieldValueConverter<TValue, string>
    {

        public BaseToRawValueConverter(TValue value) : base(value)
        { }

        public override bool PrepareData(ClientContext context)
        {
            return false;
        }


        public override string Convert()
        {
            return System.Convert.ToString(this.Value, CultureInfo.InvariantCulture);
        }
    }
}
