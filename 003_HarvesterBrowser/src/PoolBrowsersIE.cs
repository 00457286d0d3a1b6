/*
 * Runs every browser control on one background STA thread with its own WinForms message loop.
 * Start launches that thread and blocks until MessageLoop has created the form and the
 * SingleThreadedSynchronizationContext. Synchronize, StopDownloads and Exit post work from other
 * threads to that context, and a 10 ms form timer drains the posted items. Each tick rearms a
 * 20-second watchdog; if ticks stop, the watchdog aborts the thread and, on a later firing with no
 * thread, starts a new one. The constructor also applies the PoolBrowsersProxy settings.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using csExWB;

using Harvester.CoreLocalization;
using NLog;

namespace HarvesterBrowser
{
    public class PoolBrowsersIE : PoolBrowsers<BrowserIE>
    {
        private BrowserForm _mainForm;
        private Thread _thread;

        private SingleThreadedSynchronizationContext PoolContext;

        private System.Windows.Forms.Timer _timer;
        private System.Threading.Timer _watchDog;

        /// <summary>
        /// Adds PoolContext.ItemsCount to the number of browsers handed out.
        /// </summary>
        public override Int32 Taken
        {
            get
            {
                return PoolContext.ItemsCount + base.Taken;
            }
        }

        public PoolBrowsersIE()
        {
            TMyIEControls.DisableClickSounds();

            if (!TMyIEControls.SetBrowserVersion())
                exLogger.Error("Unable to set IE version 9");
            
            // Unless the system proxy is kept, the proxy is set or cleared. Any type containing
            // "http" uses one server for both schemes, so host:8080 gives
            // "http=host:8080;https=host:8080"; other types get "type=server".
            if (!PoolBrowsersProxy.System)
            {
                if (PoolBrowsersProxy.Use)
                {
                    var server = PoolBrowsersProxy.Address + ":" + PoolBrowsersProxy.Port;

                    if (PoolBrowsersProxy.Type.Contains("http"))
                        TMyIEProxy.SetProxy("http=" + server + ";https=" + server);
                    else
                        TMyIEProxy.SetProxy(PoolBrowsersProxy.Type + "=" + server);
                }
                else
                    TMyIEProxy.UnsetProxy();
            }



            _browsers = new PoolObjects<BrowserIE>(Generator);

            _watchDog = new System.Threading.Timer(WatchDog, this, Timeout.Infinite, Timeout.Infinite);
            
            // Process-wide handler for unhandled UI-thread exceptions; IntDispose removes it.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
        }

        public override void Start()
        {
            if (!IsStarted)
            {
                // Cleared so the wait below blocks until the new thread publishes its context.
                PoolContext = null;
                IntStartThread();
            }

            // Polls every 100 ms. It also waits when a started thread has not yet created its
            // context.
            while (PoolContext == null)
                Thread.Sleep(100);
        }

        public override Boolean IsStarted
        {
            get
            {
                // Started means a message-loop thread exists; MessageLoop and the watchdog both
                // set _thread to null.
                return _thread != null;
            }
        }

        public override void StopDownloads()
        {
            // Posted, so the browsers are stopped on the pool thread that owns them.
            PoolContext.Post(Terminate, null);
        }

        public override void Synchronize(SendOrPostCallback method, Object data)
        {
            PoolContext.Post(method, data);
        }

        private void timer_Tick(Object sender, EventArgs e)
        {
            //при каждом обновлениии пула - переустанавливать чувствительность
            _watchDog.Change(20000, 20000);

            // Runs every queued item on this UI thread, including items posted while draining.
            while (PoolContext.HasWorkItems)
            {
                PoolContext.ExecuteNextWorkItem();
            }
        }

        /// <summary>
        /// Thread body. The form, context, timer and any browsers created afterwards belong to this
        /// thread.
        /// </summary>
        private void MessageLoop(Object obj)
        {
            _mainForm = new BrowserForm();
            
            PoolContext = new SingleThreadedSynchronizationContext(_thread);

            _timer = new System.Windows.Forms.Timer();
            _timer.Interval = 10;
            _timer.Tick += timer_Tick;
            _timer.Start();

            // Disposes browsers left from an earlier loop, whose controls lived on an earlier
            // form.
            _browsers.Clear();

            if (ExecutionStateChanged != null)
                ExecutionStateChanged(this,null);

            try
            {
                // Blocks until ExitThread is called or the form closes; exceptions escaping the
                // loop are swallowed here.
                Application.Run(_mainForm);
            }
            catch
            {
            }

            // With _thread null, IsStarted is false, so a still-armed watchdog starts a fresh
            // thread on its next firing.
            _thread = null;
            _mainForm = null;

            _timer.Stop();

            Application.ExitThread();
        }

        private void Application_ThreadException(Object sender, ThreadExceptionEventArgs e)
        {
            exLogger.Error("Pool:Exception", e);
        }

        /// <summary>
        /// Adds the control to _mainForm, so it only works after MessageLoop has created the form.
        /// </summary>
        private BrowserIE Generator()
        {
            BrowserIE br = new BrowserIE { ConnectionStateChanged = ConnectionStateChanged };
            br.Init(_mainForm);

            if (ConnectionStateChanged != null)
                ConnectionStateChanged(br,BrowserState.Created);

            return br;
        }

        /// <summary>
        /// Stops every handed-out browser and returns it to the free queue.
        /// </summary>
        private void Terminate(Object state)
        {
            foreach (BrowserIE br in _browsers.TakenObjects)
            {
                br.Terminate();
                Put(br);
            }
        }

        /// <summary>
        /// Final shutdown on the pool thread: after ThreadStop it disposes the pool and both
        /// timers.
        /// </summary>
        private void Exit(Object state)
        {
            ThreadStop(state);

            _browsers.Dispose();
            _browsers = null;

            _timer.Dispose();
            _watchDog.Dispose();
        }

        /// <summary>
        /// ExitThread makes Application.Run return in MessageLoop, and the watchdog is disarmed so
        /// it does not restart the thread.
        /// </summary>
        private void ThreadStop(Object state)
        {
            _timer.Stop();

            Terminate(null);

            _browsers.Clear();

            Application.ExitThread();

            _watchDog.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Exit()
        {
            PoolContext.Post(Exit,null);
        }

        /// <summary>
        /// Exit is posted, so disposal finishes on the pool thread after this returns. A pool that
        /// was never started has no thread to post to. The process-wide handler goes either way.
        /// </summary>
        protected override void IntDispose()
        {
            Application.ThreadException -= Application_ThreadException;
            if (PoolContext != null)
                Exit();
        }

        /// <summary>
        /// The message loop and its controls run in a single-threaded apartment, and as a
        /// background thread it does not keep the process alive.
        /// </summary>
        private void IntStartThread()
        {
            _thread = new Thread(MessageLoop) { IsBackground = true };

            _thread.SetApartmentState(ApartmentState.STA);                
            _thread.Start();
        }

        /// <summary>
        /// Fires once timer ticks have not rearmed it for 20 s. The first firing aborts a hung
        /// thread and clears _thread; a later one, finding no thread, starts a new one.
        /// </summary>
        private static void WatchDog(Object state)
        {
            PoolBrowsersIE pool = (PoolBrowsersIE)state;

            if (pool.IsStarted)
            {
                pool.exLogger.Error("Pool:Watchdog1");

                Thread t = pool._thread;
                pool._thread = null;
                try
                {
                    t.Abort();
                }
                catch
                {
                }
            }
            else
            {
                pool.IntStartThread();
                pool.exLogger.Error("Pool:Watchdog2");
            }
        }
    }
}
