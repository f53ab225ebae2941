/*
 * Holds a configuration together with a SharePoint access checker built on a client context opened
 * for that configuration. Subclasses use it to probe whether the configured SharePoint items still
 * exist.
 */
using System;
using Microsoft.SharePoint.Client;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess.Entities;

internal abstract class ClientContextHolderBase<T> : IStatusProbe, IDisposable where T : IRetrievableConfiguration
{
    private readonly T configuration;
    private readonly SharePointAccessChecker context;

    protected ClientContextHolderBase(T configuration)
    {
        // Must be assigned before the next line, because CreateClientContext reads Configuration.
        this.configuration = configuration;
        context = new SharePointAccessChecker(CreateClientContext());
    }

    public abstract bool IsAvailable();

    public T Configuration
    {
        get { return configuration; }
    }

    protected SharePointAccessChecker Context
    {
        get { return context; }
    }

    private ClientContext CreateClientContext()
    {
        return new ClientContextProvider(Configuration, true).GetContext();
    }

    /// <summary>
    /// Only an explicit Dispose releases the checker. The finalizer passes false and touches no
    /// managed objects.
    /// </summary>
    protected virtual void ReleaseResources(bool disposing)
    {
        if (disposing)
        {
            Context.Dispose();
        }
    }

    public void Dispose()
    {
        ReleaseResources(true);
        GC.SuppressFinalize(this);
    }

    ~ClientContextHolderBase()
    {
        ReleaseResources(false);
    }
}
