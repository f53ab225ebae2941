namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon
{
    /// <summary>
    /// Names under which the transfer actions read their evaluated settings (the JSON names of
    /// <see cref="TransferActionData"/>).
    /// </summary>
    public static class TransferActionSettings
    {
        public const string SourceListUrl = "ListUrl";
        public const string TargetListUrl = "TargetListUrl";
        public const string TargetFolderPath = "TargetFolder";
    }
}
