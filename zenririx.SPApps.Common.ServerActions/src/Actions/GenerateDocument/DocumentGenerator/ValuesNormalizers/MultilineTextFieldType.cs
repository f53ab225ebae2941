namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.ValuesNormalizers
{
    /// <summary>
    /// Define supported multiline text field types
    /// </summary>
    public enum MultilineTextFieldType
    {
        /// <summary>
        /// Plain text multiline field
        /// </summary>
        PlainText,
        /// <summary>
        /// Rich text mutliline field
        /// </summary>
        RichText,
        /// <summary>
        /// Enhanced rich text multiline field
        /// </summary>
        EnhancedRichText
    }
}
