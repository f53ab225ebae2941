/*
 * Reads a wrapped list item's loaded field values to decide whether it counts as checked out or
 * lacks a committed version. It writes two system fields back with their own values. It decides
 * whether a field needs an update by comparing a new value with what the original converter
 * reports.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.Normalizers;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models;

internal sealed partial class ListItemUpdater
{
    private ListItem _item;

    public bool IsCheckedOut()
    {
        bool checkedOut = false;
        // The check field is read only when it was loaded, and a non-null value means checked out.
        if (_item.FieldValues.ContainsKey("<checkout-field>"))
        {
            checkedOut = _item["<checkout-field>"] != null;
        }

        if (!checkedOut)
        {
            // When the check field gives no answer, an item without a committed version is also
            // treated as checked out.
            checkedOut = !HasCommittedVersion();
        }

        return checkedOut;
    }

    private bool HasCommittedVersion()
    {
        bool result = true;
        object versionValue;
        object statusValue;
        int status;
        // Becomes false only when both fields are non-empty strings and the status parses to 0.
        // Status "0" gives false, so IsCheckedOut returns true, while "1", "x" or a missing field
        // gives true.
        if (_item.FieldValues.TryGetValue("<version-field>", out versionValue)
            && _item.FieldValues.TryGetValue("<version-status-field>", out statusValue)
            && versionValue is string && !string.IsNullOrEmpty((string)versionValue)
            && statusValue is string && !string.IsNullOrEmpty((string)statusValue)
            && int.TryParse((string)statusValue, out status) && status == 0)
        {
            result = false;
        }

        return result;
    }

    private void PreserveSystemFields()
    {
        // Each field is written back with its own loaded value, and only when it was loaded.
        if (_item.FieldValues.ContainsKey("<system-field-1>"))
        {
            _item["<system-field-1>"] = _item["<system-field-1>"];
        }

        if (_item.FieldValues.ContainsKey("<system-field-2>"))
        {
            _item["<system-field-2>"] = _item["<system-field-2>"];
        }
    }

    private bool IsUpdateNeeded(string newValue, ISPFieldValueConverter originalConverter)
    {
        string originalValue = originalConverter != null ? originalConverter.Convert() as string : string.Empty;
        // Without a converter no update is needed.
        if (originalConverter == null)
        {
            return false;
        }

        return originalConverter.UpdateNeeded(newValue, originalValue);
    }
}
