namespace zenririx.SPApps.Common.ServerActions.Common
{
    public partial class ListActionDataManager
    {
        /// <summary>
        /// The name under which an action reads its evaluated source item id: the JSON name of the
        /// ListItemId setting (insert rich text into PDF, which reads it through its
        /// ListActionDataManager property).
        /// </summary>
        public string PropertyNameSourceItemIdValue => "ListItemId";
    }
}
