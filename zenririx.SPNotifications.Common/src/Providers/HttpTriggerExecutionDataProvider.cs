using zenririx.SPApps.Common.ServerActions.HttpTrigger;
using zenririx.SPApps.Common.ServerAPI.HttpTrigger;
using System;
using System.Collections.Generic;

namespace zenririx.SPNotifications.Common.Providers
{
    /// <summary>
    /// Http trigger execution data provider for SPNotifications
    /// </summary>
    public class HttpTriggerExecutionDataProvider : IHttpTriggerExecutionDataProvider
    {
        /// <summary>
        /// Plain holder for one workflow run's request data; it does no validation or copying.
        /// </summary>
        private Dictionary<string, string> _requestHeaders;
        private string _requestBody;
        /// <summary>
        /// Together with ReferenceId, this forms the folder path that the file provider builds for
        /// uploaded files.
        /// </summary>
        private Guid _requestFilesContainerId;
        private HttpTriggerRequestFile[] _requestFiles;
        private Guid _referenceId;
        private IHttpTriggerFileProvider _fileProvider;

        /// <summary>
        /// Get request headers
        /// </summary>
        public Dictionary<string, string> RequestHeaders
        {
            get { return _requestHeaders; }
            set { _requestHeaders = value; }
        }

        /// <summary>
        /// Get request body
        /// </summary>
        public string RequestBody
        {
            get { return _requestBody; }
            set { _requestBody = value; }
        }

        /// <summary>
        /// Get Request Files Container ID
        /// </summary>
        public Guid RequestFilesContainerId
        {
            get { return _requestFilesContainerId; }
            set { _requestFilesContainerId = value; }
        }

        /// <summary>
        /// Get array of request files
        /// </summary>
        public HttpTriggerRequestFile[] RequestFiles
        {
            get { return _requestFiles; }
            set { _requestFiles = value; }
        }

        /// <summary>
        /// Get workflow run reference id
        /// </summary>
        public Guid ReferenceId
        {
            get { return _referenceId; }
            set { _referenceId = value; }
        }

        /// <summary>
        /// Get or set the file provider instance. The instance pass with the data provider
        /// prevent creating a provider for each file, which can be parsed for each file in group.
        /// </summary>
        public IHttpTriggerFileProvider FileProvider
        {
            get { return _fileProvider; }
            set { _fileProvider = value; }
        }
    }
}
