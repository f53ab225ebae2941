/*
 * Wraps a call's outcome as an Error or a Result; the typed Result never returns null, creating
 * and storing a new T on first read when empty.
 */
namespace zenririx.Common.ServiceData
{
    public class ServiceResponseBase
    {
        public ServiceError Error { get; set; }
        public virtual object Result { get; set; }
    }

    public class ServiceResponse<T> : ServiceResponseBase where T : new()
    {
        public new T Result
        {
            get
            {
                if (base.Result == null)
                    base.Result = new T();
                return (T)base.Result;
            }
            set => base.Result = value;
        }
    }
}
