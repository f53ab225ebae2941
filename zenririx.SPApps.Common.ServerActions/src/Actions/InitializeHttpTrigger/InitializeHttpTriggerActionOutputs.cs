/*
 * Outputs of the trigger action: headers as name-value pairs, the raw body, the body parsed as
 * JSON or kept as its string, and the received files.
 */
using zenririx.SPApps.Common.ServerActions.HttpTrigger;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.InitializeHttpTrigger
{
    public class InitializeHttpTriggerActionOutputs
    {
        public Dictionary<string, string> RequestHeaders { get; set; }

        public string RequestBody { get; set; }

        public object RequestBodyJSON { get; set; }

        public HttpTriggerRequestFile[] RequestFiles { get; set; }
    }
}
