namespace zenririx.Common.ServiceData.Calculations
{
    /// <summary>
    /// Lookup relationship mode
    /// </summary>
    public enum RelationshipMode
    {
        /// <summary>
        /// Standard mode where a ParentID column is used to target item inside a subfolder. Ideal for deep folder structures.
        /// </summary>
        Lookup,
        /// <summary>
        /// Maintained for backwards compatibility; it is the same as Lookup, ignoring any mapped information. Cannot create new calculations with this value
        /// </summary>
        MainFolderName,
        /// <summary>
        /// Saves the main folder's id (as an integer) to a custom list column on the source item. Cannot create new calculations with this value
        /// </summary>
        MainFolderLookup
    }
}
