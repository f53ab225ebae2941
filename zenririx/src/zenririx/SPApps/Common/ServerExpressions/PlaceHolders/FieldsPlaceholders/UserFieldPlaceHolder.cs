namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.FieldsPlaceholders
{
    using Microsoft.SharePoint.Client;
    using zenririx.CSOM.Normalizers;
    using zenririx.CSOM.Normalizers.FieldValues;
    using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;

    /// <summary>
    /// Reference to the field.
    /// </summary>
    [SPFieldValueType("User")]
    public class UserFieldPlaceHolder : FieldPlaceHolderContext
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UserFieldPlaceHolder"/> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="fieldInfo">The fieldinfo.</param>
        public UserFieldPlaceHolder(string key, FieldInfo fieldInfo) : base(key, fieldInfo)
        {
        }

        #endregion

        #region private properties

        /// <summary>
        /// Gets the <see cref="RawUserData"/>.
        /// </summary>
        private RawUserData GetUserData() => this.FieldValue as RawUserData;

        #endregion

        /// <summary>
        /// Gets the email.
        /// </summary>
        [PlaceHolderContextDefinition("Email", Key = "Email")]
        public object Email => GetUserData()?.Email;

        /// <summary>
        /// Gets the title.
        /// </summary>
        [PlaceHolderContextDefinition("Title", Key = "Title")]
        public object Title => GetUserData()?.DisplayName;

        /// <summary>
        /// Gets the login name.
        /// </summary>
        [PlaceHolderContextDefinition("LoginName", Key = "LoginName")]
        public object LoginName => GetUserData()?.Key;

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        [PlaceHolderContextDefinition("Id", Key = "Id")]
        public object Id => GetUserData()?.UserId;
    }
}
