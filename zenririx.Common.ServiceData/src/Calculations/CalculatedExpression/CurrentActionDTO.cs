/*
 * Names the current action by its type and internal name; PlaceholdersRequest carries it.
 */
namespace zenririx.Common.ServiceData.Calculations.CalculatedExpression
{
    public class CurrentActionDTO
    {
        public CurrentActionDTO()
        {

        }
        public string ActionType { get; set; }
        public string InernalName { get; set; }
    }
}
