/*
 * Holds static proxy settings read by the IE pool and a generic pool front-end that hands out
 * browsers of one type. Get returns null until the pool reports IsStarted; otherwise it takes a
 * browser from PoolObjects and copies the pool's CachePath onto it, and Put returns it. The base
 * Start, IsStarted and StopDownloads do nothing, so a subclass must override them and create
 * _browsers.
 */
using NLog;
using System;
using System.Threading;

namespace HarvesterBrowser
{
    public class PoolBrowsersProxy
    {
        /// <summary>
        /// System leaves the machine's proxy settings alone; otherwise Use chooses between setting
        /// and clearing the proxy.
        /// </summary>
        public static Boolean System, Use;
        public static String Type;
        public static String Address;
        public static Int32 Port;
    }

    public class PoolBrowsers<T> : IPoolBrowsers, IDisposable where T : Browser
    {
        /// <summary>
        /// Subclass generators copy this onto each browser when they create it.
        /// </summary>
        public EventHandler<Object> ConnectionStateChanged
        {
            get;
            set;
        }

        public EventHandler ExecutionStateChanged
        {
            get;
            set;
        }

        public String CachePath
        {
            get;
            set;
        }

        protected Logger exLogger = NLog.LogManager.GetLogger("exception");

        private Boolean _disposed;

        protected PoolObjects<T> _browsers;

        public virtual void Start()
        {
        }

        public virtual Boolean IsStarted
        {
            get
            {
                 return false;
            }
        }

        public virtual void StopDownloads()
        {
        }

        public virtual Int32 Taken
        {
            get
            {
                return _browsers.Taken;
            }
        }

        public Browser Get()
        {
            if (!IsStarted)
                return null;

            T item = _browsers.GetObject();
            
            // Applied on every Get, so a changed CachePath also reaches reused browsers.
            item.CachePath = CachePath;
            return item;
        }

        public void Put(Browser browser)
        {
            // The cast throws InvalidCastException if the browser is not a T.
            _browsers.PutObject((T)browser);
        }

        /// <summary>
        /// Runs the callback inline; the IE pool overrides this to post to its own thread.
        /// </summary>
        public virtual void Synchronize(SendOrPostCallback method, Object data)
        {
            method(data);
        }

        public void Dispose() 
        {
            Dispose(true);
        }

        protected virtual void IntDispose()
        {
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (!_disposed)
            {
                IntDispose();
                _disposed = true;
            }
        }
    }
}
