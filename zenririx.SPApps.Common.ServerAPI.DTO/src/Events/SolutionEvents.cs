namespace zenririx.SPApps.Common.ServerAPI.DTO.Events
{

    using System;

    /// <summary>
    /// Deployment Remove Event Data Transfer Object
    /// </summary>
    public class DeploymentDeleteEventDTO : SolutionEventBaseDTO
    {
        /// <summary>
        /// Create new Deployment Delete Event Data Transfer Object
        /// </summary>
        public DeploymentDeleteEventDTO() : base() { }

        /// <summary>
        /// Create new Deployment Delete Event Data Transfer Object
        /// </summary>
        /// <param name="deploymentRefId">Deployment Reference ID</param>
        /// <param name="solutionId">Solution ID</param>
        /// <param name="webUrl">Web URL</param>
        /// <param name="tenantId">Tenant ID</param>
        public DeploymentDeleteEventDTO(Guid deploymentRefId, Guid solutionId, string webUrl, Guid tenantId) : base(solutionId, webUrl)
        {
            // TenantId is kept only on this event type; the base event carries just the solution
            // and web, so a deployment delete is the one event that can name its tenant.
            DeploymentRefId = deploymentRefId;
            TenantId = tenantId;
        }

        /// <summary>
        /// Deployment Reference ID
        /// </summary>
        public Guid DeploymentRefId { get; set; }
        /// <summary>
        /// Tenant ID
        /// </summary>
        public Guid TenantId { get; set; }
    }


    /// <summary>
    /// SharePoint List Field Remove Event Data Transfer Object
    /// </summary>
    public class FieldRemoveEventDTO : ListRemoveEventDTO
    {
        /// <summary>
        /// Create new List Field Remove Event Data Transfer Object
        /// </summary>
        public FieldRemoveEventDTO() : base() { }
        /// <summary>
        /// Create new List Field Remove Event Data Transfer Object
        /// </summary>
        /// <param name="solutionId">Solution ID</param>
        /// <param name="webUrl">Web URL</param>
        /// <param name="listUrl">List Url</param>
        /// <param name="fieldName">List Field Name</param>
        public FieldRemoveEventDTO(Guid solutionId, string webUrl, string listUrl, string fieldName) : base(solutionId, webUrl, listUrl)
        {
            // The list URL and web are already set by the list remove base constructor, so only
            // the field name is stored here; a field remove event is a list remove event that also
            // names the field.
            FieldName = fieldName;
        }
        /// <summary>
        /// List Field Name
        /// </summary>
        public string FieldName { get; set; }
    }


    /// <summary>
    /// SharePoint List Remove Event Data Transfer Object
    /// </summary>
    public class ListRemoveEventDTO : SolutionEventBaseDTO
    {
        /// <summary>
        /// Create new List Remove Event Data Transfer Object
        /// </summary>
        public ListRemoveEventDTO() : base() { }
        /// <summary>
        /// Create new List Remote Event Data Transfer Object
        /// </summary>
        /// <param name="solutionId">Solution ID</param>
        /// <param name="webUrl">Web URL</param>
        /// <param name="listUrl">List Url</param>
        public ListRemoveEventDTO(Guid solutionId, string webUrl, string listUrl) : base(solutionId, webUrl)
        {
            // WebURL and SolutionId come from the base constructor; leaving ListUrl null makes the
            // event name no list.
            ListUrl = listUrl;
        }
        /// <summary>
        /// List Url
        /// </summary>
        public string ListUrl { get; set; }
    }

    /// <summary>
    /// Solution Remove Event Data Transfer Object
    /// </summary>
    public class SolutionDeleteEventDTO : SolutionEventBaseDTO
    {
        /// <summary>
        /// Create new Solution Remove Event Data Transfer Object
        /// </summary>
        public SolutionDeleteEventDTO() : base()
        {
        }
        /// <summary>
        /// Create new Solution Remove Event Data Transfer Object
        /// </summary>
        /// <param name="solutionId">Solution ID</param>
        /// <param name="webUrl">Web URL</param>
        public SolutionDeleteEventDTO(Guid solutionId, string webUrl) : base(solutionId, webUrl)
        {
        }
    }


    /// <summary>
    /// SharePoint Solution Event Main DTO
    /// </summary>
    public abstract class SolutionEventBaseDTO
    {
        /// <summary>
        /// Create new SolutionEventBaseDTO
        /// </summary>
        public SolutionEventBaseDTO()
        {

        }
        /// <summary>
        /// Create new SolutionEventBaseDTO
        /// </summary>
        /// <param name="solutionId">Solution ID</param>
        /// <param name="webUrl">Web URL</param>
        public SolutionEventBaseDTO(Guid solutionId, string webUrl)
        {
            // The parameterless constructor leaves SolutionId as Guid.Empty and WebURL null, so a
            // deserialized event with these missing still builds without error.
            SolutionId = solutionId;
            // Stored as given, with no trimming or checks; a null or empty URL passes through
            // unchanged.
            WebURL = webUrl;
        }
        /// <summary>
        /// Solution ID
        /// </summary>
        public Guid SolutionId { get; set; }
        /// <summary>
        /// Web URL
        /// </summary>
        public string WebURL { get; set; }
    }
}
