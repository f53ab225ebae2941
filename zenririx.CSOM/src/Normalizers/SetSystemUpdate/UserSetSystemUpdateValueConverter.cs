/*
 * Turns a SharePoint user field value into text of the form "#id". The constructors accept a user
 * value, raw user data, a number, or a string. The string may be an ID, a JSON array of raw users,
 * or a name or e-mail. When no raw data is at hand, PrepareData queues a query on the site user
 * list. After the caller executes the context, GetRawUserData reads the first match and Convert
 * formats its ID.
 */
namespace zenririx.CSOM.Normalizers.SetSystemUpdate
{
    using Microsoft.SharePoint.Client;
    using Normalizers.FieldValues;
    using Newtonsoft.Json;
    using System;
    using System.Globalization;

    [SPFieldValueType("User")]
    public class UserSetSystemUpdateValueConverter : BaseSetSystemUpdateValueConverter<FieldUserValue>
    {
        /// <summary>
        /// Holds the site user list items queued by PrepareData, and can be read only after the
        /// caller executes the context.
        /// </summary>
        private ListItemCollection UserCol;
        private RawUserData UserColumnValue;
        private string ValueString;
        /// <summary>
        /// Stays true unless the string constructor gets text that is neither an integer nor JSON;
        /// false switches the lookup to name or e-mail.
        /// </summary>
        bool ValueIsUserId = true;

        public UserSetSystemUpdateValueConverter(FieldUserValue value, CultureInfo culture) : base(value, culture)
        { }

        public UserSetSystemUpdateValueConverter(RawUserData value, CultureInfo culture) : base(null, culture)
        {
            this.UserColumnValue = value;
        }

        /// <summary>
        /// The number is turned into text and parsed as an int, so 12 gives LookupId 12. A value of
        /// 12.5 fails the parse and leaves Value null, so PrepareData falls back to the base.
        /// </summary>
        public UserSetSystemUpdateValueConverter(double value, CultureInfo culture) : base(null, culture)
        {
            int userId;
            if (int.TryParse(System.Convert.ToString(value), out userId))
            {

                this.Value = new FieldUserValue()
                {
                    LookupId = userId
                };
            }
        }

        public UserSetSystemUpdateValueConverter(string value, CultureInfo culture) : base(null, culture)
        {
            int userId;
            if (int.TryParse(value, out userId))
            {
                this.Value = new FieldUserValue()
                {
                    LookupId = userId
                };
                return;
            }

            try
            {
                // Only the first entry of a JSON array is kept. An empty or null array leaves
                // every field unset, so PrepareData falls back to the base.
                var users = JsonConvert.DeserializeObject<RawUserData[]>(value);
                if (users != null && users.Length > 0)
                {
                    this.UserColumnValue = users[0];
                }
            }
            catch (Exception)
            {
                // Text that is not valid JSON of this shape is matched as a login name or an
                // e-mail.
                this.ValueString = value;
                this.ValueIsUserId = false;
            }
        }

        public override bool PrepareData(ClientContext context)
        {
            // Nothing is queued without a context, or without an ID or text to match. Raw data
            // given to a constructor needs no lookup.
            if (context == null || (this.Value == null && this.ValueString == null))
            {
                return base.PrepareData(context);
            }

            using (var scope = new ExceptionHandlingScope(context).StartScope())
            {

                string spqlQuery = null;
                if (this.ValueIsUserId)
                {
                    spqlQuery = $"<Eq><FieldRef Name='ID'/><Value Type='Int'>{this.Value.LookupId}</Value></Eq>";
                }
                else
                {
                    // Escaping keeps characters such as & and < from breaking the CAML, so "a&b"
                    // becomes "a&amp;b".
                    var escapedValue = System.Security.SecurityElement.Escape(this.ValueString);
                    spqlQuery = $"<Or><Eq><FieldRef Name='Name'/><Value Type='Text'>{escapedValue}</Value></Eq><Eq><FieldRef Name='EMail'/><Value Type='Text'>{escapedValue}</Value></Eq></Or>";
                }

                var qry = new Microsoft.SharePoint.Client.CamlQuery()
                {
                    ViewXml = $"<View><Query><Where>{spqlQuery}</Where></Query></View>"
                };

                // Load only queues the request; the items arrive when the caller executes the
                // context.
                this.UserCol = context.Web.SiteUserInfoList.GetItems(qry);
                context.Load(this.UserCol);
            }
            // True tells the caller that a query was queued and must be executed before Convert.
            return true;
        }

        /// <summary>
        /// Raw data given at construction wins over a lookup; only the first matching list item is
        /// used.
        /// </summary>
        /// <summary>
        /// The user's raw data, read under its other name.
        /// </summary>
        public RawUserData userData
        {
            get { return GetRawUserData(); }
        }

        public RawUserData GetRawUserData()
        {
            if (this.UserColumnValue != null)
            {
                return this.UserColumnValue;
            }

            // Only the list item ID is copied from a lookup, which is all Convert needs.
            if (this.UserCol != null && this.UserCol.Count > 0)
            {
                var li = this.UserCol[0];
                return new RawUserData()
                {
                    UserId = li.Id
                };
            }
            return null;
        }

        public override string Convert()
        {
            RawUserData rawUserData = this.GetRawUserData();

            if (rawUserData == null)
            {
                // Without raw data, for example when no user matched, the base conversion is used.
                return base.Convert();
            }

            // A user ID of 12 becomes "#12".
            return $"#{rawUserData.UserId}";
        }
    }
}
