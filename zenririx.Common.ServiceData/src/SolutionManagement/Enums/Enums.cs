using zenririx.SPApps.Common;
using zenririx.SPApps.Common.ServerUtilities;
using zenririx.Common.ServiceData.SelectiveDeployment.Enums;

namespace zenririx.Common.ServiceData.SolutionManagement.Enums
{
    /// <summary>
    /// Provider for credentials
    /// </summary>
    public enum ContextProviderType
    {
        /// <summary>
        /// Not specified or other Provider
        /// </summary>
        None,
        /// <summary>
        /// Empty Provider (throws not supported exception for getting username and password)
        /// </summary>
        ManualFullfillment,
        /// <summary>
        /// Using SM Add-in credentals
        /// </summary>
        SmAddin,
        /// <summary>
        /// Using zenriRix FullTrust SPApp/Farm Solution
        /// </summary>
        FullTrust,
        /// <summary>
        /// Using credentials from existing context
        /// </summary>
        Credentials
    }

    /// <summary>
    /// Numeric values are explicit and Queued was given 6 rather than a place by order, so existing
    /// stored numbers stay valid; append new states at the end.
    /// </summary>
    public enum SMDeploymentStatus
    {
        NotStarted = 0,
        InProgress = 1,
        Completed = 2,
        PublishFailed = 3,
        SolutionAddinInstallFailed = 4,
        CompletedWithErrors = 5,
        Queued = 6
    }

    /// <summary>
    /// Values start at 1, so a default 0 matches no vendor.
    /// </summary>
    public enum VendorType : int
    {
        ALSO = 1,
        API = 2,
        Ingram = 3,
        Manual = 4,
        zenririxALSO = 5,
        zenririxIngram = 6,
        Swisscom = 7,
    }

    /// <summary>
    /// Implicit values from 0, so Unknown is the default; reordering changes the numbers.
    /// </summary>
    public enum EnvironmentType
    {
        Unknown,
        Online,
        OnPremises,
        TeamsApp
    }
}
