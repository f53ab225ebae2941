/*
 * Decides whether a single list item may be updated and builds that update for one field.
 * BuildUpdateValues skips items that are checked out or not the latest version. It then compares
 * the new converted value with the current one and only then sends a validated update. This is a
 * system update unless the configuration asks for a new version.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;
using zenririx.CSOM.Normalizers;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models;
using System;
using System.Collections.Generic;
using System.Text;

internal sealed partial class ListItemUpdater
{
    private ListItem listItem;

    internal ListItemUpdater(ListItem listItem)
    {
        this.listItem = listItem;
    }

    /// <summary>
    /// True when the CHECKOUT_USER value is loaded and not null, or when LatestVersion reports
    /// false. A CHECKOUT_USER field that was not loaded counts as not set.
    /// </summary>
    public bool IsFieldSet()
    {
        bool result = false;

        if (this.listItem.FieldValues.ContainsKey(GeneralConstants.CHECKOUT_USER))
        {
            result = this.listItem[GeneralConstants.CHECKOUT_USER] != null;
        }

        if (!result)
        {
            result = !this.LatestVersion();
        }

        return result;
    }

    /// <summary>
    /// Returns false only when IS_CURRENT_VERSION is a non-empty string and VERSION_LEVEL is a
    /// string that parses to 0. Any missing, non-string or unparsable value yields true.
    /// </summary>
    private bool LatestVersion()
    {
        bool result = true;

        if (this.listItem.FieldValues.TryGetValue(GeneralConstants.IS_CURRENT_VERSION, out object isCurrentVersion)
            && this.listItem.FieldValues.TryGetValue(GeneralConstants.VERSION_LEVEL, out object versionLevel)
            && isCurrentVersion is string && !string.IsNullOrEmpty((string)isCurrentVersion)
            && versionLevel is string && !string.IsNullOrEmpty((string)versionLevel)
            && int.TryParse((string)versionLevel, out int versionTLevel) && versionTLevel == 0)
        {
            result = false;
        }

        return result;
    }

    private void EnsureFieldValue()
    {
        // EDITOR and MODIFIED_BY are assigned their own loaded values, and only when they were
        // loaded, before ValidateUpdateListItem runs.
        if (this.listItem.FieldValues.ContainsKey(GeneralConstants.EDITOR))
        {
            this.listItem[GeneralConstants.EDITOR] = this.listItem[GeneralConstants.EDITOR];
        }

        if (this.listItem.FieldValues.ContainsKey(GeneralConstants.MODIFIED_BY))
        {
            this.listItem[GeneralConstants.MODIFIED_BY] = this.listItem[GeneralConstants.MODIFIED_BY];
        }
    }

    public IList<ListItemFormUpdateValue> BuildUpdateValues(UpdateItemConfiguration updateItemConfiguration)
    {
        if (!this.IsFieldSet())
        {
            // Without a converter the new value is the empty string.
            string stringValue = (updateItemConfiguration.Converter != null) ? updateItemConfiguration.Converter.Convert() as string : string.Empty;

            if (this.UpdateNeeded(stringValue, updateItemConfiguration.OriginalConverter))
            {
                this.EnsureFieldValue();
                var systemUpdate = !updateItemConfiguration.IncrementItemVersion;

                var updateParameters = new List<ListItemFormUpdateValue>() { new ListItemFormUpdateValue { FieldName = updateItemConfiguration.FieldName, FieldValue = stringValue } };

                return this.listItem.ValidateUpdateListItem(updateParameters, systemUpdate, string.Empty);
            }
        }

        return new List<ListItemFormUpdateValue>();
    }

    private bool UpdateNeeded(string value, ISPFieldValueConverter originalConverter)
    {
        string fieldValue = (originalConverter != null) ? originalConverter.Convert() as string : string.Empty;

        // Without an original converter no update is made, whatever the new value.
        if (originalConverter == null) return false;

        return originalConverter.UpdateNeeded(value, fieldValue);
    }
}
