namespace zenririx.SPApps.Common.CamlQuery.Mapping.ContentType
{
    /// <summary>
    /// Content type field names: the item field holding the content type id (also the JSON name of the
    /// create-folder action's ContentTypeId setting, under which its evaluated value is read).
    /// </summary>
    public static class CTField
    {
        public const string CONTENT_TYPE_ID_FIELD_NAME = "ContentTypeId";
    }
}
