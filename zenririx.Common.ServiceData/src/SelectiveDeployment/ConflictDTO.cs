namespace zenririx.Common.ServiceData.SelectiveDeployment
{
    using zenririx.Common.ServiceData.SelectiveDeployment.Enums;

    /// <summary>
    /// A conflict found when verifying a template change, how it is resolved and the control that
    /// resolves it in the UI.
    /// </summary>
    public class ConflictDTO
    {
        public VerificationConflictType ConflictType { get; set; }

        public ConflictResolvingControType ControlType { get; set; }

        public string Message { get; set; }
    }
}
