namespace zenririx.CSOM.DataProviders
{
    using Microsoft.SharePoint.Client;

    /// <summary>
    /// What part 004's triggered actions read of a list before they compare item versions.
    /// </summary>
    public partial class ListDataProvider
    {
        /// <summary>
        /// Whether the target list (the listId constructor's) keeps item versions.
        /// </summary>
        public bool IsVersioningEnabled()
        {
            Context.Load(this._target, l => l.EnableVersioning);
            Context.ExecuteQuery();
            return this._target.EnableVersioning;
        }
    }
}
