// Stand-in for the client runtime of the SharePoint client library (Microsoft.SharePoint.Client.Runtime):
// ClientContext, ClientObject, collections, Load/ExecuteQuery. Changes are queued and applied to the site's
// JSON store file by ExecuteQuery; reads come from the store as loaded when the context opened it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client.StandIn;

namespace Microsoft.SharePoint.Client
{
    public class ClientRuntimeContext : IDisposable
    {
        internal readonly List<Action> Pending = new List<Action>();
        SiteData siteData;
        /// <summary>The site collection's store data, read when first needed (a missing site fails then, with a 404).</summary>
        internal SiteData SiteData { get => siteData ?? (siteData = SiteStore.Open(Url)); set => siteData = value; }
        internal bool Dirty;
        internal ClientContext Ctx => (ClientContext)this;

        public ClientRuntimeContext(string url) { Url = url; }
        public string Url { get; }
        public ICredentials Credentials { get; set; }
        public int RequestTimeout { get; set; } = 180000;
        /// <summary>
        /// Fixed here, while the library reports the version the server sent back and has none
        /// before a query has run.
        /// </summary>
        public Version ServerLibraryVersion => new Version(16, 0, 0, 0);
        internal EventHandler<WebRequestEventArgs> Executing;
        public event EventHandler<WebRequestEventArgs> ExecutingWebRequest { add => Executing += value; remove => Executing -= value; }

        /// <summary>Runs the ExecutingWebRequest handlers as a request to the site would, and returns its headers.</summary>
        internal WebHeaderCollection FireExecutingWebRequest()
        {
            var executor = new WebRequestExecutor((HttpWebRequest)WebRequest.Create(Url + "/_vti_bin/client.svc/ProcessQuery"));
            Executing?.Invoke(this, new WebRequestEventArgs(executor));
            return executor.RequestHeaders;
        }

        /// <summary>
        /// The retrievals are ignored here: every property reads straight from the store whether it
        /// was loaded or not, while the library throws PropertyOrFieldNotInitializedException for a
        /// property that was not retrieved.
        /// </summary>
        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            if (clientObject == null) throw new ArgumentNullException(nameof(clientObject));
            clientObject.Loaded = true;
            Pending.Add(clientObject.Validate);
        }

        public IEnumerable<T> LoadQuery<T>(IQueryable<T> clientObjects) where T : ClientObject => new QueryResult<T>(clientObjects);

        /// <summary>
        /// The library builds a new proxy of type T over the same object; here anything but a field
        /// is cast directly, so a wrong T throws InvalidCastException at once.
        /// </summary>
        public T CastTo<T>(ClientObject obj) where T : ClientObject => obj is Field f ? FieldCasting.Cast<T>(f) : (T)obj;

        public void ExecuteQuery()
        {
            FireExecutingWebRequest();
            var actions = Pending.ToList();
            Pending.Clear();
            foreach (var a in actions) a();
            if (Dirty && siteData != null)
            {
                SiteStore.Save(siteData);
                Dirty = false;
            }
        }

        /// <summary>
        /// Runs synchronously here and returns a completed task, while the library sends the
        /// request asynchronously.
        /// </summary>
        public Task ExecuteQueryAsync() { ExecuteQuery(); return Task.FromResult(0); }

        internal void Queue(Action action) { Pending.Add(() => { action(); Dirty = true; }); }

        public virtual void Dispose() { }

        /// <summary>Results of LoadQuery: filled when ExecuteQuery runs (evaluated on enumeration).</summary>
        class QueryResult<T> : IEnumerable<T>
        {
            readonly IEnumerable<T> source;
            public QueryResult(IEnumerable<T> source) { this.source = source; }
            public IEnumerator<T> GetEnumerator() => source.ToList().GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }

    public class ClientContext : ClientRuntimeContext
    {
        Web web;
        Site site;

        public ClientContext(string webFullUrl) : base(webFullUrl.TrimEnd('/'))
        {
        }

        public Web Web
        {
            get
            {
                if (web == null)
                {
                    var path = new Uri(Url).AbsolutePath.TrimEnd('/');
                    var data = SiteData.Webs.Where(w => (path + "/").StartsWith(w.ServerRelativeUrl.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
                        .OrderByDescending(w => w.ServerRelativeUrl.Length).FirstOrDefault();
                    if (data == null) throw new ServerException("Web not found: " + Url);
                    web = new Web(this, data);
                }
                return web;
            }
        }

        public Site Site => site ?? (site = new Site(this));

        internal string HostUrl => new Uri(Url).GetLeftPart(UriPartial.Authority);
    }

    public class WebRequestEventArgs : EventArgs
    {
        public WebRequestEventArgs(WebRequestExecutor executor) { WebRequestExecutor = executor; }
        public WebRequestExecutor WebRequestExecutor { get; }
    }

    public class WebRequestExecutor
    {
        public WebRequestExecutor(HttpWebRequest request) { WebRequest = request; }
        public HttpWebRequest WebRequest { get; }
        public WebHeaderCollection RequestHeaders { get; } = new WebHeaderCollection();
    }

    public class ClientObject
    {
        internal bool Loaded;
        protected ClientObject(ClientRuntimeContext context) { Context = context; }
        public ClientRuntimeContext Context { get; }
        internal ClientContext Ctx => (ClientContext)Context;
        /// <summary>
        /// Never null here, while the library gives null until the object has been loaded.
        /// </summary>
        public bool? ServerObjectIsNull => IsNull;
        internal virtual bool IsNull => false;
        /// <summary>A loaded object the store does not hold fails at ExecuteQuery, as on a server.</summary>
        internal virtual void Validate() { }
        /// <summary>
        /// Always true here, as is AreItemsAvailable, while the library answers true only for
        /// properties and items a query has retrieved.
        /// </summary>
        public bool IsPropertyAvailable(string propertyName) => true;
    }

    public class ClientValueObject
    {
        public virtual void FromJson(JsonReader reader) { }
    }

    /// <summary>Reads the JSON the client runtime receives.</summary>
    public class JsonReader
    {
        readonly System.IO.TextReader reader;
        public JsonReader(System.IO.TextReader reader, ClientRuntimeContext context) { this.reader = reader; }
        internal string ReadToEnd() => reader.ReadToEnd();
    }

    public class ClientResult<T>
    {
        public ClientResult() { }
        public ClientResult(T value) { Value = value; }
        public T Value { get; internal set; }
    }

    public abstract class ClientObjectCollection : ClientObject, IEnumerable
    {
        protected ClientObjectCollection(ClientRuntimeContext context) : base(context) { }
        internal abstract IEnumerable Items { get; }
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
        public bool AreItemsAvailable => true;
    }

    /// <summary>A collection evaluated from the store each time it is read.</summary>
    public class ClientObjectCollection<T> : ClientObjectCollection, IEnumerable<T>, IQueryable<T> where T : ClientObject
    {
        readonly Func<IEnumerable<T>> source;
        internal ClientObjectCollection(ClientRuntimeContext context, Func<IEnumerable<T>> source) : base(context) { this.source = source; }
        internal virtual IEnumerable<T> Source => source();
        internal override IEnumerable Items => Source.ToList();
        public int Count => Source.Count();
        public T this[int index] => Source.ElementAt(index);
        public new IEnumerator<T> GetEnumerator() => Source.ToList().GetEnumerator();
        public Type ElementType => typeof(T);
        public Expression Expression => Source.ToList().AsQueryable().Expression;
        public IQueryProvider Provider => Source.ToList().AsQueryable().Provider;
    }

    public class ClientObjectList<T> : ClientObjectCollection<T> where T : ClientObject
    {
        internal ClientObjectList(ClientRuntimeContext context, Func<IEnumerable<T>> source) : base(context, source) { }
    }

    public static class ClientObjectQueryableExtension
    {
        public static IQueryable<T> Include<T>(this IQueryable<T> clientObjects, params Expression<Func<T, object>>[] retrievals) where T : ClientObject => clientObjects;
    }

    public class ServerException : Exception
    {
        public ServerException(string message, string errorTypeName = "Microsoft.SharePoint.SPException", int errorCode = -2146232832) : base(message)
        {
            ServerErrorTypeName = errorTypeName;
            ServerErrorCode = errorCode;
        }
        public string ServerErrorTypeName { get; }
        public int ServerErrorCode { get; }
        public string ServerErrorValue { get; set; }
        public string ServerStackTrace { get; set; }
        public string ServerErrorTraceCorrelationId { get; set; }
        public object ServerErrorDetails { get; set; }
    }

    public class ServerUnauthorizedAccessException : ServerException
    {
        public ServerUnauthorizedAccessException(string message) : base(message, "System.UnauthorizedAccessException", -2147024891) { }
    }
}
