/*
 * Describes one solution deployment to a SharePoint site: package and SPFx versions, environment,
 * status and start date, publish history, and context data kept as a JSON string.
 */
using System;
using zenririx.Common.ServiceData.Publish;

namespace zenririx.Common.ServiceData.SolutionManagement;

public class SolutionDeploymentDTO
{
    public string Name { get; set; }
    public string SharePointSiteUrl { get; set; }
    public string MaintenanceListUrl { get; set; }

    /// <summary>
    /// Defaults to false, so migration is marked as required only when it is set explicitly.
    /// </summary>
    public bool MigrationRequired { get; set; } = false;

    public string PackageVersion { get; set; }
    public string SPFxVersion { get; set; }

    public Enums.EnvironmentType EnvironmentType { get; set; }
    public Guid? PublishId { get; set; }

    public Guid? PackageId { get; set; }

    public Enums.SMDeploymentStatus Status { get; set; }
    public DateTime? StartDate { get; set; }
    public PublishHistoryModel[] History { get; set; }

    public string ContextDataJSON { get; set; }
}
