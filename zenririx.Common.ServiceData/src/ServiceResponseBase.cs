/*
 * Holds the outcome of a service call as an untyped Result plus an Error, which ServiceConnector
 * sets itself when the HTTP status is not a success.
 */
namespace zenririx.Common.ServiceData
{
    using System;

    public class ServiceResponseBase
    {
        #region Properties

        private ServiceError _error;
        private Object _result;

        public ServiceError Error
        {
            get { return _error; }
            set { _error = value; }
        }

        public virtual Object Result
        {
            get { return _result; }
            set { _result = value; }
        }

        #endregion Properties
    }
}
