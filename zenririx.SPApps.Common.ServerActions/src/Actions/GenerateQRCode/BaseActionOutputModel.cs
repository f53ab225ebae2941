namespace zenririx.SPApps.Common.ServerActions.Outputs
{
    /// <summary>
    /// An action's output that is one value; later actions read it as the output's Value.
    /// </summary>
    public class BaseActionOutputModel<T>
    {
        public BaseActionOutputModel(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
