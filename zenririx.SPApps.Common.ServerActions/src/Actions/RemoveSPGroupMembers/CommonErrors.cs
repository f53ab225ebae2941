namespace zenririx.PartnerPortal.Shared.MessageConstants
{
    /// <summary>
    /// Error texts of the group member actions.
    /// </summary>
    public static class CommonErrors
    {
        public const string MissingGroupParameterValue = "The \"Group\" parameter is not specified.";
        /// <summary>Followed by the parser's own message.</summary>
        public const string ValidateTheExpressionForValue = "Validate the expression for the value: ";
    }
}
