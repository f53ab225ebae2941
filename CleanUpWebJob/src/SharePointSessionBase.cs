/*
 * Base class for change-log writers bound to one configuration. The constructor builds a client
 * context from the configuration through ClientContextProvider and wraps it, together with the
 * list id, in a WebHookUpdater; writes go through that updater.
 */
using System;
using zenririx.SPNotifications.Common.Providers;
using Microsoft.SharePoint.Client;
using zenririx.SPNotifications.DataAccess.Entities;

abstract class SharePointSessionBase<T> : IChangeLogWriter, IDisposable where T : IRetrievableConfiguration
{
    private readonly T _configuration;
    private readonly WebHookUpdater _webHookUpdater;

    protected abstract Guid GetListId(T configEntity);

    protected SharePointSessionBase(T configEntity)
    {
        // This must be set before the next line, because ConfigClientContext reads it through
        // GetConfiguration. GetListId runs before the derived constructor body, so overrides may
        // rely only on configEntity.
        _configuration = configEntity;
        _webHookUpdater = new WebHookUpdater(ConfigClientContext(), GetListId(configEntity));
    }

    public T GetConfiguration()
    {
        return _configuration;
    }

    protected WebHookUpdater GetSession()
    {
        return _webHookUpdater;
    }

    public virtual bool TryWriteChangeLog(ChangeLog changeLog, string value, DateTime date)
    {
        return GetSession().UpdateListWebHook(changeLog, value, date);
    }

    private ClientContext ConfigClientContext()
    {
        return new ClientContextProvider(GetConfiguration(), true)
            .GetContext();
    }

    protected virtual void DisposeResources(bool disposing)
    {
        // Only an explicit Dispose releases the updater; the finalizer path passes false and does
        // nothing here.
        if (disposing)
        {
            GetSession().Dispose();
        }
    }

    public void Dispose()
    {
        DisposeResources(true);
        // Suppress finalization.
        GC.SuppressFinalize(this);
    }

    ~SharePointSessionBase()
    {
        DisposeResources(false);
    }
}
