using System;
using System.Threading;

namespace HarvesterBrowser
{
    /// <summary>
    /// A pool of browsers whatever their kind, as PoolBrowsers offers it.
    /// </summary>
    public interface IPoolBrowsers : IDisposable
    {
        EventHandler<Object> ConnectionStateChanged { get; set; }

        String CachePath { get; set; }

        void Start();

        void StopDownloads();

        Int32 Taken { get; }

        Browser Get();

        void Put(Browser browser);

        void Synchronize(SendOrPostCallback method, Object data);
    }
}
