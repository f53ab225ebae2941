/*
 * Manual order that extends the shared definition with an Id, its deployments, identifying Guids
 * and a vendor type held as an int rather than the enum.
 */
using System;

namespace zenririx.Common.ServiceData.SolutionManagement;

public class ManualOrderDTO : DefinitionBaseDTO
{
    public int Id { get; set; }
    public SolutionManualDeploymentDTO[] Deployments { get; set; }
    public Guid UniqueIndentifier { get; set; }
    public Guid ProductId { get; set; }
    public int VendorTypeId { get; set; }
}
