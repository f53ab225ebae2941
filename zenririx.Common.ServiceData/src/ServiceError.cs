/*
 * Describes a failed service call as a type label and a message; ServiceConnector fills only
 * ErrorMessage and leaves ErrorType null.
 */
namespace zenririx.Common.ServiceData
{
    public class ServiceError
    {
        #region Properties

        private string _errorType;
        private string _errorMessage;

        public string ErrorType
        {
            get { return _errorType; }
            set { _errorType = value; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        #endregion Properties
    }
}
