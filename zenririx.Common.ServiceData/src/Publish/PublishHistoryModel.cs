namespace zenririx.Common.ServiceData.Publish
{
    /// <summary>
    /// One publish of a deployment, as listed in SolutionDeploymentDTO.History. No code reads its
    /// fields; it travels as received.
    /// </summary>
    public class PublishHistoryModel
    {
    }
}
