using System;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerUtilities.Utilities
{
    public static class LookupFieldHelper
    {
        /// <summary>
        /// SharePoint's built-in lookup fields onto the item's own file and folder data: their value
        /// is the looked-up text itself, not a lookup value with an item id.
        /// </summary>
        private static readonly HashSet<string> BuiltinValueOnlyLookupFields = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "FileLeafRef", "FileRef", "FileDirRef", "File_x0020_Type", "File_x0020_Size", "Created_x0020_Date",
            "Last_x0020_Modified", "FSObjType", "ItemChildCount", "FolderChildCount", "UniqueId", "ProgId", "ScopeId"
        };

        public static bool DoesBuiltinLookupFieldStoreValueOnly(string fieldName)
        {
            return !string.IsNullOrEmpty(fieldName) && BuiltinValueOnlyLookupFields.Contains(fieldName);
        }
    }
}
