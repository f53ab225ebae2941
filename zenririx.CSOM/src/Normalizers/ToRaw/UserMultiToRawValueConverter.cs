/*
 * Turns several user values into a JSON array of raw user data. PrepareData builds a single-user
 * converter for each value and lets each one queue its lookup. After the caller executes the
 * context, Convert gathers the users each converter found.
 */
namespace zenririx.CSOM.Normalizers.ToRaw
{
    using Microsoft.SharePoint.Client;
    using Normalizers.FieldValues;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Script.Serialization;

    [SPFieldValueType("UserMulti")]
    public class UserMultiToRawValueConverter : BaseToRawValueConverter<FieldUserValue[]>
    {
        private RawUserData[] rawUserValues;
        /// <summary>
        /// Holds one UserToRawValueConverter per user value, filled by PrepareData and read by
        /// Convert.
        /// </summary>
        private List<UserToRawValueConverter> UserColQuerys = new List<UserToRawValueConverter>();
        public UserMultiToRawValueConverter(FieldUserValue[] value) : base(value)
        {
        }

        public override bool PrepareData(ClientContext context)
        {
            if (this.Value != null)
            {
                this.UserColQuerys.AddRange(this.Value.Select(v => new UserToRawValueConverter(v)));
            }
            bool result = false;
            foreach (var qry in this.UserColQuerys)
            {
                // The result is true if any single-user converter queued a query, telling the
                // caller to execute the context.
                if (qry.PrepareData(context))
                    result = true;
            }
            return result;
        }

        public override string Convert()
        {
            // Users whose lookup found no list item are left out.
            RawUserData[] result = this.rawUserValues ?? this.UserColQuerys.Select(col => col.GetRawUserData()).Where(u => u != null).ToArray();
            if (!result.AnyNG())
            {
                return null;
            }
            JavaScriptSerializer jss = new JavaScriptSerializer();
            // The output has the same shape as the single-user converter's output, only with more
            // entries.
            return jss.Serialize(result);
        }
    }
}
