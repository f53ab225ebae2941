/*
 * Turns one user value into a JSON array holding that user's raw data. PrepareData queues a query
 * on the site user list for the user's ID. After the caller executes the context, GetRawUserData
 * reads the first match and Convert serializes it, giving null when nothing matched.
 */
namespace zenririx.CSOM.Normalizers.ToRaw
{
    using Microsoft.SharePoint.Client;
    using Normalizers.FieldValues;
    using System.Web.Script.Serialization;

    [SPFieldValueType("User")]
    public class UserToRawValueConverter : BaseToRawValueConverter<FieldUserValue>
    {
        /// <summary>
        /// Filled by PrepareData, and may be read only after the queued query has run.
        /// </summary>
        private ListItemCollection UserCol;
        public UserToRawValueConverter(FieldUserValue value) : base(value)
        {

        }
        /// <summary>
        /// The array form takes the first user. A null or empty array leaves Value null, so nothing
        /// is queued and Convert gives null.
        /// </summary>
        public UserToRawValueConverter(FieldUserValue[] value) : base(value != null && value.Length > 0 ? value[0] : null)
        {

        }

        public override bool PrepareData(ClientContext context)
        {
            if (context == null || this.Value == null)
            {
                // Without a context or a user, the base reports that nothing was queued.
                return base.PrepareData(context);
            }

            using (var scope = new ExceptionHandlingScope(context).StartScope())
            {
                // User ID 7 gives a CAML filter on ID equal to 7.
                var spqlQuery = $"<Eq><FieldRef Name='ID'/><Value Type='Int'>{this.Value.LookupId}</Value></Eq>";
                var qry = new Microsoft.SharePoint.Client.CamlQuery()
                {
                    ViewXml = $"<View><Query><Where>{spqlQuery}</Where></Query></View>"
                };

                this.UserCol = context.Web.SiteUserInfoList.GetItems(qry);
                context.Load(this.UserCol);
            }
            // True tells the caller to execute the context before converting.
            return true;
        }

        public RawUserData GetRawUserData()
        {
            // Returns null when PrepareData queued nothing or when no site user has that ID.
            if (this.UserCol == null || this.UserCol.Count == 0)
            {
                return null;
            }

            var li = this.UserCol[0];
            // Key, EMail and Title are read from the list item; a value that is not a string
            // becomes null through the as cast.
            return new RawUserData()
            {
                UserId = li.Id,
                Key = li["Key"] as string,
                Email = li["EMail"] as string,
                DisplayName = li["Title"] as string
            };
        }

        public override string Convert()
        {
            RawUserData rawUserData = this.GetRawUserData();
            if (rawUserData == null)
            {
                return null;
            }

            JavaScriptSerializer jss = new JavaScriptSerializer();
            // A single-element array keeps the output in the same shape as the multi-user
            // converter's output.
            return jss.Serialize(new RawUserData[] { rawUserData });
        }
    }
}
