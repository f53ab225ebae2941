/*
 * Carries the response body as a plain object, so whatever form SetResponseOutput received is kept
 * unchanged.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.HTTPRequest
{
    internal class HTTPRequestActionOutputs
    {
        private object _responseBody;

        public object ResponseBody
        {
            get
            {
                return _responseBody;
            }
            set
            {
                _responseBody = value;
            }
        }
    }
}
