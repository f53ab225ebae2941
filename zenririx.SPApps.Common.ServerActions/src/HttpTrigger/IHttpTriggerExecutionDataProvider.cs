/*
 * Describes the request data an HTTP trigger execution reads: headers as a string dictionary, the
 * body text, request file entries with their container id, a reference id and a file provider.
 */
using zenririx.SPApps.Common.ServerAPI.HttpTrigger;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.HttpTrigger
{
    public interface IHttpTriggerExecutionDataProvider
    {
        Dictionary<string, string> RequestHeaders { get; set; }
        string RequestBody { get; set; }
        System.Guid RequestFilesContainerId { get; set; }
        HttpTriggerRequestFile[] RequestFiles { get; set; }
        System.Guid ReferenceId { get; set; }
        IHttpTriggerFileProvider FileProvider { get; set; }
    }
}
