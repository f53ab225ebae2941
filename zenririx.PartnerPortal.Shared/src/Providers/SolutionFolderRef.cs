using Microsoft.SharePoint.Client;
using zenririx.PartnerPortal.Shared.Entities.Assets;
using System;

namespace zenririx.PartnerPortal.Shared.Providers
{
	/// <summary>
	/// Contains infortmations of a solution folder.
	/// </summary>
	public class SolutionFolderRef
	{
		/// <summary>
		/// Gets the ID of the solution.
		/// </summary>
		public Guid SolutionId { get; set; }

		/// <summary>
		/// Gets the name of the folder in the 'FolderName' property of the solution configuration item.
		/// </summary>
		public string FolderName { get; set; }

		/// <summary>
		/// Gets the unqiue server relative URL of the folder.
		/// </summary>
		public string ServerRelativeUrl { get; set; }

		/// <summary>
		/// Gets the related deployment name.
		/// </summary>
		public string DeploymentName { get; set; }
	}
}
