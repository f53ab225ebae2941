namespace zenririx.SPApps.Common.ServerActions.Common
{
    /// <summary>Values the file actions share.</summary>
    public static partial class CommonConstants
    {
        public const string PDF_FILE_EXTENSION = ".pdf";
    }
}
