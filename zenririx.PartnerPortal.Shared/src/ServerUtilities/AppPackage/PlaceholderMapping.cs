namespace zenririx.PartnerPortal.Shared.ServerUtilities.AppPackage
{
    /// <summary>
    /// Pairs a placeholder text with the value that replaces it in package files.
    /// </summary>
    public class PlaceholderMapping
    {
        public string Placeholder { get; set; }

        public string Value { get; set; }
    }
}
