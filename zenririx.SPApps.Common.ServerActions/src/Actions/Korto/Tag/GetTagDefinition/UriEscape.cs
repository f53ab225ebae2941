using System;

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Utilities
{
    /// <summary>
    /// Written from its caller (GetTagDefinitionAction): escapes a query parameter's name or value
    /// (RFC 3986, Uri.EscapeDataString, as UploadRecordAction escapes its values); null gives "".
    /// </summary>
    internal static class UriEscape
    {
        public static string Escape(string value)
        {
            return value == null ? string.Empty : Uri.EscapeDataString(value);
        }
    }
}
