namespace zenririx.Common.ServiceData.SolutionManagement
{
    /// <summary>
    /// This class contains the values to initiate the operation of Contribution Model M01. This operation is used to
    /// submit the creation request of a (type of) project or SharePoint site from Project Manager (PWA Customer or Archive Site)  
    /// or Archive Site forms, the entry points 1 and 2 of a project or SharePoint site life cycle.
    /// </summary>
    public class AddOrderInstanceModel
    {
        /// <summary>
        /// Identifier of the request.
        /// </summary>
        public int ManualOrderId { get; set; }

        /// <summary>
        /// URL to the new site or new project (if the site is PWA)
        /// </summary>
        public string SiteUrl { get; set; }

        /// <summary>
        /// Contact address of the customer placing the order.
        /// </summary>
        public string CustomerEmail { get; set; }
    }
}
