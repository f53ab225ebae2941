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
        MainFolderLookup,

        /// <summary>
        /// Source and target are the same item; no lookup links them.
        /// </summary>
        SameItem,

        /// <summary>
        /// Target items point at the source through a single-value lookup.
        /// </summary>
        One,

        /// <summary>
        /// Target items point at the source through a multi-value lookup.
        /// </summary>
        Many,

        /// <summary>
        /// Child items are aggregated as rows of their parent.
        /// </summary>
        ChildAsRow,

        /// <summary>
        /// Values are assigned by hand; only assigned values are recalculated.
        /// </summary>
        Manual,

        /// <summary>
        /// The source list holds a field naming the list that receives the value.
        /// </summary>
        ListReceivingField,

        /// <summary>
        /// Items are related through a lookup into another list resolved by URL.
        /// </summary>
        RelatedList,

        /// <summary>
        /// No mode was chosen.
        /// </summary>
        NotSet,

        // Other names the code uses: Cascade is the ParentID column mode (Lookup), SPLookup the
        // single-value lookup.
        Cascade = Lookup,
        SPLookup = One
    }
}
