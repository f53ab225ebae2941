/*
 * Base for cleanup jobs run against a unit of work; disabled unless overridden.
 */
using zenririx.SPNotifications.DataAccess;

internal abstract class CleanupJobBase
{
    public abstract void Run(UnitOfWork unitOfWork);

    public virtual bool IsEnabled()
    {
        return false;
    }
}
