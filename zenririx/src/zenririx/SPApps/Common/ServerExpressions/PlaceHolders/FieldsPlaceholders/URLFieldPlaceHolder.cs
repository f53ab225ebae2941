namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.FieldsPlaceholders
{
    using Microsoft.SharePoint.Client;
    using zenririx.CSOM.Normalizers;
    using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;

    /// <summary>
    /// Reference to the field.
    /// </summary>
    [SPFieldValueType("URL")]
    public class URLFieldPlaceHolder : FieldPlaceHolderContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="URLFieldPlaceHolder"/> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="fieldInfo">The fieldinfo.</param>
        public URLFieldPlaceHolder(string key, FieldInfo fieldInfo) : base(key, fieldInfo)
        {
        }

        /// <summary>
        /// Gets the URL.
        /// </summary>
        [PlaceHolderContextDefinition("Url", Key = "Url")]
        public object Url => (this.FieldValue as FieldUrlValue)?.Url;

        /// <summary>
        /// Gets the description.
        /// </summary>
        [PlaceHolderContextDefinition("Description", Key = "Description")]
        public object Description => (this.FieldValue as FieldUrlValue)?.Description;

        /// <inheritdoc cref="FieldPlaceHolderContext"/>
        public override object IsEmpty => !(this.FieldValue is FieldUrlValue urlFieldValue) || string.IsNullOrEmpty(urlFieldValue.Url);
    }
}
