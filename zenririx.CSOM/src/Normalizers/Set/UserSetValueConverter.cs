/*
 * Resolves one person or group field value to RawUserData. A numeric ID or FieldUserValue is
 * looked up by ID in the site's user information list. Text that is neither a number nor JSON is
 * treated as a name prefix and matched against item titles. A JSON RawUserData array is used
 * directly. PrepareData queues the list query, GetRawUserData reads the first returned row once
 * the context's query has run, and Convert wraps the result in a one-element JSON array.
 */
using System;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using System.Web.Script.Serialization;
using zenririx.CSOM.Normalizers.FieldValues;

namespace zenririx.CSOM.Normalizers.Set
{
    [SPFieldValueType("User")]
    public class UserSetValueConverter : BaseSetValueConverter<FieldUserValue>
    {
        /// <summary>
        /// Rows returned by the user information list query; they hold data only after the
        /// context's query has been executed.
        /// </summary>
        ListItemCollection _items;
        RawUserData _rawData;

        string _groupKey;
        /// <summary>
        /// False only for name text, which selects the Title query instead of the ID query.
        /// </summary>
        bool _isUser = true;
     
        public UserSetValueConverter(Microsoft.SharePoint.Client.FieldUserValue value, System.Globalization.CultureInfo culture) : base(value, culture){}
        public UserSetValueConverter(RawUserData value, System.Globalization.CultureInfo culture) : base(null, culture)
        {
            _rawData = value;
        }
        public UserSetValueConverter(double value, System.Globalization.CultureInfo culture) : base(null, culture)
        {
            int tmp = 0;
            // The double is turned into text and parsed as an integer, so 5 becomes LookupId 5,
            // while 5.5 fails and leaves Value null.
            if (Int32.TryParse(System.Convert.ToString(value), out tmp))
            {
                this.Value = new FieldUserValue() { LookupId = tmp };
            }
        }

        public UserSetValueConverter(string value, System.Globalization.CultureInfo culture) : base(null, culture)
        {
            int tmp = 0;
            if (Int32.TryParse(value, out tmp))
            {
                this.Value = new FieldUserValue() { LookupId = tmp };
            }
            else
            {
                try
                {
                    var left = JsonConvert.DeserializeObject<RawUserData[]>(value);
                    // Only the first element of a JSON array is kept; an empty array leaves
                    // nothing to resolve.
                    if (left != null && left.Length > 0)
                    {
                        _rawData = left[0];
                    }
                }
                catch (Exception)
                {
                    // Text that is neither an integer nor JSON becomes a Title prefix to search
                    // for, for example "Site Owners".
                    _groupKey = value;
                    _isUser = false;
                }
            }
        }

        public override bool PrepareData(ClientContext context)
        {
            if (context != null && (this.Value != null || _groupKey != null))
            {
                // The exception-handling scope keeps a server error in this query from failing the
                // rest of the context's batch.
                using (var scope = new ExceptionHandlingScope(context).StartScope())
                {
                    string str;
                    if (this._isUser)
                    {
                        // FieldUserValue derives from FieldLookupValue, so the cast exposes
                        // LookupId for the ID match.
                        str = $"<Eq><FieldRef Name='ID' /><Value Type='Number'>{((Microsoft.SharePoint.Client.FieldLookupValue)this.Value).LookupId}</Value></Eq>";
                    }
                    else
                    {
                        // SecurityElement.Escape keeps characters such as < and & from breaking
                        // the CAML XML: "R&D" is written as "R&amp;D".
                        str = "<BeginsWith><FieldRef Name='Title' /><Value Type='Text'>" + System.Security.SecurityElement.Escape(this._groupKey) + "</Value></BeginsWith>";
                    }

                    CamlQuery camlQuery = new CamlQuery()
                    {
                        ViewXml = $"<View Scope='RecursiveAll'><Query><Where>{str}</Where></Query><RowLimit Paged='FALSE'>{200}</RowLimit></View>"
                    };
                    this._items = context.Web.SiteUserInfoList.GetItems(camlQuery);
                    context.Load(this._items);
                }
                return true;
            }
            return base.PrepareData(context);
        }

        public RawUserData GetRawUserData()
        {
            if (_rawData != null)
                return this._rawData;

            // Only the first matching row is used, even when a Title prefix matches several
            // entries.
            if (this._items != null && this._items.Count > 0)
            {
                var item = this._items[0];

                return new RawUserData()
                {
                    UserId = item.Id,
                    Key = item["Name"] as string,
                    Email = item["EMail"] as string,
                    DisplayName = item["Title"] as string
                };
            }

            return null;
        }

        public override string Convert()
        {
            var data = GetRawUserData();
            if (data == null)
            {
                return base.Convert();
            }

            var jSerializer = new JavaScriptSerializer();
            // A single value is still written as an array, the same shape
            // UserMultiSetValueConverter produces.
            return jSerializer.Serialize(new[] { data });
        }
    }
}
