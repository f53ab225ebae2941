namespace zenririx.SPNotifications.ActionsWebJob
{
    /// <summary>
    /// Names of the columns the calculations keep in SharePoint lists.
    /// </summary>
    public static class DataUtils
    {
        /// <summary>
        /// The target list's column holding the source (parent) item's id, read by a metadata
        /// inheritance in the Lookup (Cascade) relationship mode: "a ParentID column is used to
        /// target item inside a subfolder" (009's RelationshipMode).
        /// </summary>
        public const string CalculationTargetParentIdColumnName = "ParentID";
    }
}
