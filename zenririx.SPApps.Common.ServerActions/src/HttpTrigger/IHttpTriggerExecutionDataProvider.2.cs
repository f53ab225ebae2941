/*
 * Describes what an HTTP-triggered execution receives: request headers and body, uploaded file
 * entries with their container id, a reference id and a provider for the files.
 */
using System;
using System.Collections.Generic;
using zenririx.SPApps.Common.ServerAPI.HttpTrigger;

namespace zenririx.SPApps.Common.ServerActions.HttpTrigger
{
    public interface IHttpTriggerExecutionDataProvider
    {
        Dictionary<string, string> RequestHeaders { get; set; }

        string RequestBody { get; set; }

        Guid RequestFilesContainerId { get; set; }

        HttpTriggerRequestFile[] RequestFiles { get; set; }

        Guid ReferenceId { get; set; }

        IHttpTriggerFileProvider FileProvider { get; set; }
    }
}
