/*
 * Holds a function name together with its arguments as a mutable pair; Arguments is an untyped
 * object array that stays null until set.
 */
namespace zenririx.Common.ServiceData.BA.FunctionsPlaceholder
{
    public class FunctionSchema
    {
        private string _functionName;
        private object[] _arguments;
        public FunctionSchema() { }

        public string FunctionName { get => _functionName; set => _functionName = value; }
        public object[] Arguments { get => _arguments; set => _arguments = value; }
    }
}
