namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.ValuesNormalizers
{
    using CSOM.Normalizers;
    using Microsoft.SharePoint.Client;
    using Newtonsoft.Json;
    using SPApps.Common.ServerUtilities;
    using System;
    using System.Globalization;

    public class DateTimeNormilizer : SPFieldValueConverter<DateTime?, string>
    {
        private readonly FieldDateTime field;
        public DateTimeNormilizer(DateTime value, FieldDateTime field) : base(value)
        {
            this.field = field;
        }

        public DateTimeNormilizer(DateTime? value, FieldDateTime field) : base(value)
        {
            this.field = field;
        }

        protected FieldDateTime Field
        {
            get
            {
                return this.field;
            }
        }
        /// <summary>
        /// Records the field's display format as JSON field info; with no field, no info is set and
        /// Convert keeps the time part. Always returns false.
        /// </summary>
        public override bool PrepareData(ClientContext context)
        {
            if (Field != null)
            {
                DateTimeColumnData fieldinfo = new DateTimeColumnData();
                fieldinfo.DisplayFormat = Field.DisplayFormat;
                string serialized = JsonConvert.SerializeObject(fieldinfo);
                base.SetJsonFieldInfo(serialized);
            }

            return false;
        }

        public override string Convert()
        {
            string result = null;
            // MinValue is treated as "no date" and yields an empty string rather than a formatted
            // year-one date.
            if (Value == DateTime.MinValue)
            {
                result = string.Empty;
            }
            else if (this.Value.HasValue == true)
            {
                if (string.IsNullOrEmpty(base.FieldInfoJSON) == false)
                {
                    var parsed = JsonConvert.DeserializeObject<DateTimeColumnData>(base.FieldInfoJSON);
                    var format = parsed.DisplayFormat;
                    // Date-only columns drop the time, so 2024-03-05 14:30 becomes 2024-03-05
                    // 00:00:00.
                    if (format == DateTimeFieldFormatType.DateOnly)
                    {
                        this.Value = this.Value.Value.Date;
                    }
                    else
                    {
                        // In case the data, coming from the client, has datetime set to 12:00AM,
                        // it means that it may be a date column thta's currently stored in a DataTime column.
                        // Such column do not have any identified by flags set on the client side,
                        // but are using the DayTimeFormat.DateOnly format in schem.xml.
                        // They are being converted according to that at the start of the function.
                        // However, if the data is set to exaclty 12:00AM (which is very rare), it will be displayed incorrectly.
                        // In order to avoid such situations, we are incrementing the seconds of the datetime,
                        // which creates a valid timestamp that is handed correctly on the client side.                        

                        if (Value.Value.TimeOfDay == TimeSpan.Zero)
                        {
                            Value = Value.Value.Date.AddSeconds(1);
                        }
                    }
                }
                // Invariant formatting keeps the output independent of the server culture, e.g.
                // "03/05/2024 00:00:01".
                result = Value.Value.ToString(DateTimeFormatInfo.InvariantInfo);
            }
            else
            {
                // Only reached for a null value; converting null yields an empty string.
                result = System.Convert.ToString(Value, CultureInfo.InvariantCulture);
            }

            return result;
        }
    }
}
