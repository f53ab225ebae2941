namespace zenririx.SPApps.Common.ServerActions
{
    /// <summary>
    /// Texts of the actions' error messages. A message tagged RSTag_MessageFullyVisibleForEndUsersAsIs
    /// reaches the flow's history as it is.
    /// </summary>
    public static partial class Resources
    {
        public const string RSTag_MessageFullyVisibleForEndUsersAsIs = "[EndUserVisible]";

        public const string Manager_UpdateListItem_ItemFetch_Error_f = "The items to update could not be loaded: {0}";

        /// <summary>
        /// The text of the resource for a message; the tag says how the message is shown and is not
        /// part of the text.
        /// </summary>
        public static string GetStringAndMapException(string resource, string tag)
        {
            return resource;
        }
    }
}
