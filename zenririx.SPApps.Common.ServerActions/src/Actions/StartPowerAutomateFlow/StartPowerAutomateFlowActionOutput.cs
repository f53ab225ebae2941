/*
 * Output shape of StartPowerAutomateFlowAction, holding the normalized HTTP response body passed
 * to SetOutput.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.StartPowerAutomateFlow
{
    internal class StartPowerAutomateFlowActionOutput
    {
        private object _responseBody;

        public StartPowerAutomateFlowActionOutput()
        {
        }

        public object ResponseBody { get => _responseBody; set => _responseBody = value; }
    }
}
