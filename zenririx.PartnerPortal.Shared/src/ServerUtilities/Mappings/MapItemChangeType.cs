namespace zenririx.PartnerPortal.Shared.ServerUtilities.Mappings
{
    /// <summary>
    /// Member order sets the numbers; New is zero and is the default.
    /// </summary>
    public enum MapItemChangeType
    {
        New,
        Removed,
        Exist,
        // the names MapItem sets them under
        Added = New,
        Modified = Exist
    }
}
