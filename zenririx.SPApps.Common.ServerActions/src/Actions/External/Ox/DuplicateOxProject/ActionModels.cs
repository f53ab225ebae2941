namespace zenririx.SPApps.Common.ServerActions.Actions.External.Ox.DuplicateOxProject
{
    /// <summary>
    /// Names under which the duplicate-project action reads its evaluated settings: the JSON names of
    /// <see cref="DuplicateOxProjectActionData"/>.
    /// </summary>
    public static class ActionModels
    {
        public const string ApiKey = "ApiKey";
        public const string SourceProjectId = "SourceProjectId";
        public const string TargetProjectId = "TargetProjectId";
        public const string Services = "Services";
        public const string CustomerId = "CustomerId";
        public const string TargetProjectName = "TargetProjectName";
    }
}
