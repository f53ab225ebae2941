/*
 * Types the Result of ServiceResponseBase as T and creates a new T on first read when none is
 * stored, so this Result never returns null.
 */
namespace zenririx.Common.ServiceData
{
    public class ServiceResponse<T>: ServiceResponseBase where T : new()
    {
        #region Properties

        public new T Result
        {
            get
            {
                if (base.Result == null)
                {
                    base.Result = new T();
                }

                return (T)base.Result;
            }

            set { base.Result = value; }
        }

        #endregion Properties
    }
}
