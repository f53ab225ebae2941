namespace zenririx.Common.SPAccessProvider
{
    /// <summary>
    /// Kind of deployment a configuration is bound to; stored as its number (DeploymentContextType columns).
    /// </summary>
    public enum DeploymentContextType
    {
        Default = 0,
        KSEE = 1,
        SP2019Deployment = 2
    }
}
