namespace zenririx.Common.ServiceData.SelectiveDeployment
{
    using zenririx.Common.ServiceData.SelectiveDeployment.Enums;

    /// <summary>
    /// The inputs of one deployment: full or selective, and for a selective one the options chosen.
    /// </summary>
    public class DeploymentInputsDTO
    {
        public InputsDeploymentType DeploymentType { get; set; }

        public SelectiveDeploymentOptionsDTO Options { get; set; }
    }
}
