#region Using Directives
using System;
#endregion

namespace zenririx.Common.ServiceData.BA.FunctionsPlaceholder
{
    /// <summary>
    /// Represents a function schema with its name and arguments for server-side evaluation.
    /// </summary>
    public class FunctionSchema
    {
        #region Public properties

        /// <summary>
        /// The name of the function to be evaluated.
        /// </summary>
        public string FunctionName { get; set; }

        /// <summary>
        /// Array of arguments to be passed to the function.
        /// </summary>
        public object[] Arguments { get; set; }

        #endregion
    }

    /// <summary>
    /// Contains the secure data required for server-side function evaluation.
    /// </summary>
    public class ServerSideEvaluationSecureData
    {
        #region Public properties

        /// <summary>
        /// The unique identifier of the solution context for this function evaluation.
        /// </summary>
        public string SolutionId { get; set; }

        /// <summary>
        /// The URL of the site where the function is being evaluated.
        /// </summary>
        public string SiteUrl { get; set; }

        /// <summary>
        /// The identifier of the tenant containing the site.
        /// </summary>
        public string TenantId { get; set; }

        /// <summary>
        /// Signature of the request.
        /// </summary>
        public string Sign { get; set; }

        /// <summary>
        /// The identifier of the user making the function evaluation request.
        /// </summary>
        public string UserId { get; set; }

        #endregion
    }

    /// <summary>
    /// Complete model for server-side function evaluation combining secure data and function schema.
    /// </summary>
    public class ServerSideFunctionModel
    {
        #region Public properties

        /// <summary>
        /// Secure data including tenant, site, and user information.
        /// </summary>
        public ServerSideEvaluationSecureData Data { get; set; }

        /// <summary>
        /// The function to be evaluated with its arguments.
        /// </summary>
        public FunctionSchema Function { get; set; }

        #endregion
    }
}
