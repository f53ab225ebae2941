/*
 * Wraps an array of service definitions so they travel as one object.
 */
using zenririx.Common.ServiceData.SelectiveDeployment;

namespace zenririx.Common.ServiceData.SolutionManagement;

public class SolutionServicesDTO
{
    public ServiceDefinitionDTO[] Services { get; set; }
}
