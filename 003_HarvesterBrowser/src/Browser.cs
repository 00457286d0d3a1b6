/*
 * Base class for a page fetcher: subclasses override Download and fill _txt, _html and _links,
 * which callers read back through lastText, lastHtml and lastLinks. State changes go out through
 * NotifyConnectionStateChanged, which stores only states ordered at or after Downloaded unless
 * forced. Progress states are therefore reported without overwriting BrowserState. A watchdog
 * timer, armed by watchDogReset and cleared by watchDogStop, logs a fatal entry if a command runs
 * 10% past its timeout. Pages can be saved under CachePath with a file name built from the URL,
 * and disposing stops the watchdog and calls the subclass's IntDispose once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Harvester;
using Harvester.Logger;
using NLog;
using Harvester.CoreLocalization;
using IfacesEnumsStructsClasses;

namespace HarvesterBrowser
{
    public class Browser : IDisposable
    {
        public EventHandler<Object> ConnectionStateChanged;

        /// <summary>
        /// Stays -1 until assigned; nothing in this class assigns it.
        /// </summary>
        public Int32 Id = -1;

        /// <summary>
        /// NotifyConnectionStateChanged writes this only for states ordered at or after Downloaded,
        /// or when forced; subclasses also set it directly.
        /// </summary>
        public BrowserState BrowserState;

        public Object UserData;

        public Double Progress;

        public String CachePath
        {
            get;
            set;
        }

        /// <summary>
        /// Milliseconds, converted by Download from second-based arguments.
        /// </summary>
        protected Int32 _connectTimeoutMs, _commandTimeoutMs;

        protected String _txt;
        protected String _html;
        protected List<String> _links = new List<String>();

        protected Logger log;

        protected Logger exLogger = NLog.LogManager.GetLogger("exception");

        /// <summary>
        /// Absolute URI of the current page. It is the cache key and appears in log and timeout
        /// messages.
        /// </summary>
        protected String _lastUrl;

        /// <summary>
        /// Fires TimeOutHard. It is created disarmed (Infinite), so it does nothing until
        /// watchDogReset.
        /// </summary>
        private Timer _watchDog;

        private Boolean _disposed;

        public Browser()
        {
            // One logger per instance, keyed by its hash code.
            log = RichLoggers.GetLogger(GetHashCode().ToString());

            _watchDog = new Timer(TimeOutHard, this, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Only records the timeouts, converting seconds to milliseconds (30 becomes 30000), and
        /// returns false; overrides do the actual fetch.
        /// </summary>
        public virtual Boolean Download(Uri url, Int32 timeoutConnect, Int32 timeoutCommand)
        {
            _connectTimeoutMs = timeoutConnect * 1000;
            _commandTimeoutMs = timeoutCommand * 1000;

            return false;
        }

        public String lastText()
        {
            return _txt;
        }

        public IEnumerable<String> lastLinks()
        {
            return _links;
        }

        public String lastHtml()
        {
            return _html;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected void watchDogReset()
        {
            // Adds 10% slack to the command timeout, so 20000 ms gives 22000 ms. The value is both
            // due time and period, so the timer keeps firing until it is stopped or reset.
            Int32 period = (Int32)(_commandTimeoutMs * 1.1);
            _watchDog.Change(period, period);
        }

        protected void watchDogStop()
        {
            _watchDog.Change(Timeout.Infinite, Timeout.Infinite);
        }

        protected void NotifyConnectionStateChanged(BrowserState state, Boolean forceState = false)
        {
            // States ordered below Downloaded are only broadcast, not stored, unless forceState is
            // set.
            if (state >= BrowserState.Downloaded || forceState)
                BrowserState = state;

            // Handler exceptions are logged and swallowed so a faulty subscriber cannot break the
            // download path.
            try
            {
                if (ConnectionStateChanged != null)
                    ConnectionStateChanged(this, state);
            }
            catch (Exception e)
            {
                exLogger.Error("StateChange", e);
            }
        }

        protected void WriteToCache()
        {
            // Pages loaded from a file: URI, such as a cached copy, are not written back.
            if (!_lastUrl.StartsWith("file:"))
            {
                var cacheFile = CachedUrl(_lastUrl);
                if (cacheFile != null)
                    System.IO.File.WriteAllText(cacheFile, _html, System.Text.Encoding.UTF8);
                LogInfo("cached to",cacheFile);
            }
        }

        /// <summary>
        /// The name is the Base64 of the UTF-8 URL with '/' swapped for '_', so it never contains a
        /// path separator. A null CachePath yields null, which callers treat as caching being off.
        /// </summary>
        protected String CachedUrl(String url)
        {
            if (CachePath == null)
                return null;
            else
                return CachePath + "\\" + Convert.ToBase64String(Encoding.UTF8.GetBytes(url)).Replace('/', '_') + ".html";
        }

        protected void LogInfo(String logCommand, String arg)
        {
            log.Info(LocalizationCore.GetLocString("Browser") + ":" + LocalizationCore.GetLocString(logCommand) + " " + arg);
        }

        protected void LogError(String logCommand, String arg)
        {
            log.Error(LocalizationCore.GetLocString("Browser") + ":" + LocalizationCore.GetLocString(logCommand) + " " + arg);
        }

        protected virtual void IntDispose()
        {
        }

        /// <summary>
        /// Cleanup runs only on the first call with disposing true. _disposed is set either way,
        /// which also makes NeedStop true.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _watchDog.Dispose();
                    IntDispose();
                }
            }

            _disposed = true;
        }

        /// <summary>
        /// Watchdog callback. It only logs the URL as fatal and stops nothing.
        /// </summary>
        private static void TimeOutHard(object state)
        {
            Browser b = (Browser)state;
            b.exLogger.Fatal("BadTimeout", b._lastUrl);
        }

        /// <summary>
        /// Soft timeout report; subclasses call it from their own timers.
        /// </summary>
        protected void TimeOut()
        {
            LogError("Timeout", _lastUrl);
            NotifyConnectionStateChanged(BrowserState.Timeout);
        }

        protected void NavigateError(String message = null)
        {
            LogError("Error", _lastUrl + (String.IsNullOrWhiteSpace(message) ? "" : "\t" + message));
            NotifyConnectionStateChanged(BrowserState.Error);
        }

        /// <summary>
        /// True once disposal has begun; worker loops test it to end.
        /// </summary>
        protected bool NeedStop
        {
            get
            {
                return _disposed;
            }
        }
    }
}
