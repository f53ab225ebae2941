using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;

namespace zenririx.SPApps.Common.ServerExpressions
{
    public partial class FieldsPlaceHoldersFactory
    {
        /// <summary>
        /// The property keys the field placeholder contexts declare (Url, Email, IsChanged, ...).
        /// </summary>
        private static readonly Lazy<HashSet<string>> fieldPropertyKeys = new Lazy<HashSet<string>>(() =>
            new HashSet<string>(typeof(FieldsPlaceHoldersFactory).Assembly.GetTypes()
                .Where(t => typeof(FieldPlaceHolderContext).IsAssignableFrom(t))
                .SelectMany(t => t.GetProperties())
                .SelectMany(p => p.GetCustomAttributes<PlaceHolderContextDefinitionAttribute>())
                .Where(a => !string.IsNullOrEmpty(a.Key))
                .Select(a => a.Key)));

        /// <summary>
        /// The field internal name a placeholder names: without the field markers ("[[Title]]")
        /// and without a property suffix ("Title_Url" gives "Title") or lookup path ("City.Title" gives "City").
        /// </summary>
        public static string NormalizePlaceHolder(string placeholder)
        {
            string key = placeholder ?? string.Empty;
            if (key.StartsWith(PlaceHolderConsts.PlaceHolderStart) && key.EndsWith(PlaceHolderConsts.PlaceHolderEnd))
            {
                key = key.Substring(PlaceHolderConsts.PlaceHolderStart.Length, key.Length - PlaceHolderConsts.PlaceHolderStart.Length - PlaceHolderConsts.PlaceHolderEnd.Length);
            }
            // A lookup path ("City.Title") names the lookup field of the item first.
            if (key.IndexOf('.') > 0)
            {
                key = key.Substring(0, key.IndexOf('.'));
            }
            int index = key.LastIndexOf('_');
            if (index > 0 && fieldPropertyKeys.Value.Contains(key.Substring(index + 1)))
            {
                key = key.Substring(0, index);
            }
            return key;
        }
    }
}
