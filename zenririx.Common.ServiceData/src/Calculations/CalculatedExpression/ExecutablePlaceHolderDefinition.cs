/*
 * A placeholder definition that adds a literal string; the display name is passed straight to the
 * base constructor.
 */
namespace zenririx.Common.ServiceData.Calculations.CalculatedExpression
{
    public class ExecutablePlaceHolderDefinition : PlaceholderDefinition
    {
        public ExecutablePlaceHolderDefinition(string displayName) : base(displayName)
        {

        }
        public string Literal { get; set; }
    }
}
