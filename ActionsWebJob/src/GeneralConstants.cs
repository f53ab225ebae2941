/// <summary>
/// SharePoint names the top-level files of this part read items by (ListItemUpdater,
/// LookupListValueProvider): internal names of built-in fields and names of field types.
/// </summary>
internal static class GeneralConstants
{
    public const string CHECKOUT_USER = "CheckoutUser";
    public const string IS_CURRENT_VERSION = "_IsCurrentVersion";
    public const string VERSION_LEVEL = "_Level";
    public const string EDITOR = "Editor";
    public const string MODIFIED_BY = "Modified_x0020_By";

    /// <summary>
    /// Field type names, as a change log column stores its FieldType (FieldType.ToString()).
    /// </summary>
    public static class FIELD_TYPES
    {
        public const string USER = "User";
        public const string LOOKUP = "Lookup";
    }
}
