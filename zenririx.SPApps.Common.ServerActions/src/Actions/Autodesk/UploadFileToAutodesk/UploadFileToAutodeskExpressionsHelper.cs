namespace zenririx.SPApps.Common.ServerActions.Actions.Autodesk.UploadFileToAutodesk
{
    // Written from its caller (UploadFileToAutodeskAction): the keys under which the action reads its
    // evaluated settings, i.e. the JSON names of UploadFileToAutodeskActionData's properties.
    internal static class UploadFileToAutodeskExpressionsHelper
    {
        public const string Expression_ListItemId = "ListItemId";
        public const string Expression_ClientId = "ClientId";
        public const string Expression_ClientSecret = "ClientSecret";
        public const string Expression_Bucket = "Bucket";
        public const string Expression_RetentionPolicy = "RetentionPolicy";
    }
}
