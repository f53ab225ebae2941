namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.FieldsPlaceholders
{
    using System.Linq;
    using zenririx.CSOM.Normalizers;
    using zenririx.CSOM.Normalizers.FieldValues;
    using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;

    /// <summary>
    /// Reference to the field.
    /// </summary>
    [SPFieldValueType("UserMulti")]
    public class UserMultiFieldPlaceHolder : FieldPlaceHolderContext
    {
        #region init

        /// <summary>
        /// Separator constant used to join multi results.
        /// </summary>
        private static string mvSeparatorConst = ",";

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UserMultiFieldPlaceHolder"/> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="fieldInfo">The fieldinfo.</param>
        public UserMultiFieldPlaceHolder(string key, FieldInfo fieldInfo) : base(key, fieldInfo)
        {
        }

        #endregion

        #region private helpers

        /// <summary>
        /// Gets the <see cref="RawUserData"/>.
        /// </summary>
        private RawUserData[] GetUserData() => this.FieldValue as RawUserData[];

        #endregion

        /// <summary>
        /// Gets the email.
        /// </summary>
        [PlaceHolderContextDefinition("Email", Key = "Email")]
        public object Email
        {
            get
            {
                string emails = null;
                // A null or empty user array gives null, not an empty string.
                if (GetUserData() != null && GetUserData().Any())
                {
                    // Emails are joined with a comma in field order, e.g. two users give
                    // "a@x,b@y".
                    emails = string.Join(mvSeparatorConst, GetUserData().Select(m => m.Email));
                }

                return emails;
            }
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        [PlaceHolderContextDefinition("Title", Key = "Title")]
        public object Title
        {
            get
            {
                string names = null;
                if (GetUserData() != null && GetUserData().Any())
                {
                    // Display names are joined the same way; null for no users.
                    names = string.Join(mvSeparatorConst, GetUserData().Select(m => m.DisplayName));
                }

                return names;
            }
        }

        /// <summary>
        /// Gets the login name.
        /// </summary>
        [PlaceHolderContextDefinition("LoginName", Key = "LoginName")]
        public object LoginName
        {
            get
            {
                string loginNames = null;
                if (GetUserData() != null && GetUserData().Any())
                {
                    // Login keys are joined the same way; null for no users.
                    loginNames = string.Join(mvSeparatorConst, GetUserData().Select(m => m.Key));
                }

                return loginNames;
            }
        }

        /// <summary>
        /// Gets the user identifier.
        /// </summary>
        [PlaceHolderContextDefinition("Id", Key = "Id")]
        public object Id
        {
            get
            {
                string ids = null;
                if (GetUserData() != null && GetUserData().Any())
                {
                    // User ids are joined with a comma, e.g. "5,12"; null for no users.
                    ids = string.Join(mvSeparatorConst, GetUserData().Select(m => m.UserId));
                }

                return ids;
            }
        }
    }
}
