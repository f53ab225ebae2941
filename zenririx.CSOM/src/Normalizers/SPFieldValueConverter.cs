/*
 * Abstract base for field converters. It holds the input value, an optional culture and the
 * column's JSON info, and it serves ISPFieldValueConverter by forwarding the untyped interface
 * calls to the typed abstract Convert and PrepareData.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Globalization;

namespace zenririx.CSOM.Normalizers
{
    public abstract class SPFieldValueConverter<TValue, TConvert> : ISPFieldValueConverter
    {
        #region [ Public members ]
        protected TValue Value;
        protected string FieldInfoJSON;
        protected System.Globalization.CultureInfo Culture;

        /// <summary>
        /// Leaves Culture null.
        /// </summary>
        public SPFieldValueConverter(TValue value)
        {
            Value = value;
        }

        public SPFieldValueConverter(TValue value, System.Globalization.CultureInfo culture)
        {
            Value = value;
            Culture = culture;
        }

        public abstract TConvert Convert();
        public abstract bool PrepareData(ClientContext context);
        #endregion

        #region [ ISPFieldValueConverter implementation ]

        object ISPFieldValueConverter.Convert()
        {
            return Convert();
        }

        bool ISPFieldValueConverter.PrepareData(ClientContext s)
        {
            return this.PrepareData(s);
        }

        /// <summary>
        /// The factory calls this after the constructor returns, so FieldInfoJSON is still null
        /// while a subclass constructor runs.
        /// </summary>
        public void SetJsonFieldInfo(string jsonInfo)
        {
            this.FieldInfoJSON = jsonInfo;
        }

        /// <summary>
        /// Null and empty count as equal; anything else uses an ordinal string comparison. So ""
        /// against null gives false, and "5" against "5.0" gives true.
        /// </summary>
        public virtual bool UpdateNeeded(string newValueConverted, string originalValueConverted)
        {
            if (string.IsNullOrEmpty(newValueConverted) && string.IsNullOrEmpty(originalValueConverted))
            {
                return false;
            }
            return newValueConverted != originalValueConverted;

        }
        #endregion
    }
}
