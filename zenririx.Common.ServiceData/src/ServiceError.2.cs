/*
 * Holds a failure's type and message for a ServiceResponse.
 */
namespace zenririx.Common.ServiceData
{
    public class ServiceError
    {
        public string ErrorType { get; set; }
        public string ErrorMessage { get; set; }
    }
}
