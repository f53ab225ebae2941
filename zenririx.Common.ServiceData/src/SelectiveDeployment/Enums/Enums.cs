/*
 * Three enumerations for selective deployment: which controls get conflict handling, whether
 * inputs are deployed fully or selectively, and how a verification conflict is classified.
 */
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.Common.ServiceData.SelectiveDeployment.Enums
{
    /// <summary>
    /// None marks a control that is ignored; only CrossSiteLookup carries a StringValue text.
    /// </summary>
    public enum ConflictResolvingControType
    {
        /// <summary>
        /// Ignore this type of control
        /// </summary>
        None,
        /// <summary>
        /// Control is a cross site lookup
        /// </summary>
        [StringValue("CSLOOKUP")]
        CrossSiteLookup
    }

    public enum InputsDeploymentType
    {
        None,
        FullDeployment,
        SelectiveDeployment
    }

    /// <summary>
    /// Each member's StringValue text is the same as its name.
    /// </summary>
    public enum VerificationConflictType
    {
        [StringValue("Warning")]
        Warning,
        [StringValue("AutomaticResolve")]
        AutomaticResolve,
        [StringValue("ManuallyResolve")]
        ManuallyResolve,
        [StringValue("Error")]
        Error,
        [StringValue("UIControlResolve")]
        UIControlResolve
    }
}
