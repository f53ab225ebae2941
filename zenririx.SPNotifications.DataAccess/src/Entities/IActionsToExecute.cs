/*
 * Pairs a count of actions to execute with a long time value.
 */
namespace zenririx.SPNotifications.DataAccess.Entities
{
    public interface IActionsToExecute
    {        
        int ActionsToExecute { get; set; }
        long ActionsToExecuteTime { get; set; }
    }
}
