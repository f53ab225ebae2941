/*
 * Supplies current and original field values for expression evaluation by combining a list item
 * with two of its versions. GetFieldValues overlays the current version's values on the item's own
 * values. GetOriginalFieldValues starts from a caller's field values and overlays the previous
 * version's values for the same keys, after applying any optional replacements. Version values
 * pass through ConvertValuesToCurrentTimeZone, which converts each DateTime from UTC through the
 * TimeZoneProvider. The item's own values are copied without conversion.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;

namespace zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation
{
    public class ListItemVersionValuesProvider : IEvaluationFieldValuesProvider
    {
        private readonly ListItem _listItem;
        private readonly ListItemVersion _currentVersion;
        private readonly ListItemVersion _prevVersion;

        private readonly TimeZoneProvider _timeZoneProvider;

        /// <summary>
        /// Optional replacements for original values. Only keys already taken from the previous
        /// version are replaced, so these can never add new keys.
        /// </summary>
        private readonly Dictionary<string, object> _additionalOriginalValues;

        public ListItem ListItem => this._listItem;
        public ListItemVersion CurrentVersion => this._currentVersion;
        public ListItemVersion PreviousVersion => this._prevVersion;

        public TimeZoneProvider TimeZoneProvider => this._timeZoneProvider;

        public Dictionary<string, object> AdditionalOriginalValues => _additionalOriginalValues;

        public ListItemVersionValuesProvider(ListItem item, ListItemVersion currentVersion,
            ListItemVersion prevVersion, TimeZoneProvider timeZoneProvider,
            Dictionary<string, object> additionalOriginalValues = null)
        {
            this._listItem = item;
            this._currentVersion = currentVersion;
            this._prevVersion = prevVersion;

            this._timeZoneProvider = timeZoneProvider;

            this._additionalOriginalValues = additionalOriginalValues;
        }

        public Dictionary<string, object> GetFieldValues()
        {
            // Version values are converted from UTC before the merge, while the item's own values
            // below are copied as they are.
            Dictionary<string, object> currentFieldValues = this.ConvertValuesToCurrentTimeZone(this.CurrentVersion.FieldValues);

            // Copying the item's values first keeps fields the version lacks, and a key present in
            // both takes the version's value. For example, item {Title:"A", Status:"Open"} and
            // version {Status:"Closed"} give {Title:"A", Status:"Closed"}.
            Dictionary<string, object> fieldValues = new Dictionary<string, object>(this.ListItem.FieldValues);

            foreach (KeyValuePair<string, object> val in currentFieldValues)
            {
                fieldValues[val.Key] = val.Value;
            }

            return fieldValues;
        }

        public Dictionary<string, object> GetOriginalFieldValues(Dictionary<string, object> fieldValues)
        {
            // With no previous version there are no original values, so an empty dictionary is
            // returned instead of the passed values.
            if (this.PreviousVersion == null)
            {
                return new Dictionary<string, object>();
            }

            Dictionary<string, object> originalFieldValues = new Dictionary<string, object>();

            foreach (KeyValuePair<string, object> val in this.PreviousVersion.FieldValues)
            {
                // Only fields that the caller's dictionary contains are taken from the previous
                // version.
                if (fieldValues.ContainsKey(val.Key))
                {
                    originalFieldValues[val.Key] = val.Value;
                }
            }

            if (this.AdditionalOriginalValues != null)
            {
                foreach (KeyValuePair<string, object> val in this.AdditionalOriginalValues)
                {
                    // A replacement applies only to a key the previous version supplied. Other
                    // keys in AdditionalOriginalValues are ignored.
                    if (originalFieldValues.ContainsKey(val.Key))
                    {
                        originalFieldValues[val.Key] = val.Value;
                    }
                }
            }

            // Conversion runs after the replacements, so a DateTime among AdditionalOriginalValues
            // is converted from UTC as well.
            Dictionary<string, object> originalCurrentFieldValues = this.ConvertValuesToCurrentTimeZone(originalFieldValues);

            // Starting from the caller's values keeps fields the previous version lacked at their
            // current value. For example, fieldValues {Title:"B", Status:"Closed"} and previous
            // {Status:"Open"} give {Title:"B", Status:"Open"}.
            Dictionary<string, object> result = new Dictionary<string, object>(fieldValues);

            foreach (KeyValuePair<string, object> val in originalCurrentFieldValues)
            {
                result[val.Key] = val.Value;
            }

            return result;
        }

        private Dictionary<string, object> ConvertValuesToCurrentTimeZone(Dictionary<string, object> originalFieldValues)
        {
            // Writes into a copy, so the input dictionary is left unchanged while it is
            // enumerated. Only values boxed as DateTime are converted; null and every other type
            // pass through untouched.
            Dictionary<string, object> result = new Dictionary<string, object>(originalFieldValues);

            foreach (KeyValuePair<string, object> val in originalFieldValues)
            {
                if (val.Value is DateTime)
                {
                    DateTime utcValue = (DateTime)val.Value;
                    result[val.Key] = this.TimeZoneProvider.ConvertUtcToCurrentSPTime(utcValue);
                }
            }

            return result;
        }


    }
}
