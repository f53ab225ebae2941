/*
 * Contract for loading a configuration by integer id from a unit of work and reading its change
 * log.
 */
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;

internal abstract class ConfigurationAccessorBase<T>
{
    public abstract T GetConfiguration(UnitOfWork unitOfWork, int id);

    public abstract ChangeLog GetChangeLog(T configuration);
}
