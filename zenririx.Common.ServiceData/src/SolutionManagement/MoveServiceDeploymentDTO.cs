/*
 * Request to move the deployment at a site URL from one service to another.
 */
using System;

namespace zenririx.Common.ServiceData.SolutionManagement;

public class MoveServiceDeploymentDTO
{
    public Guid CurrentServiceId { get; set; }
    public Guid NewServiceId { get; set; }
    public string SiteUrl { get; set; }
}
