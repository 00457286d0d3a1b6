/*
 * Downloads pages through an embedded cEXWB control hosted on a shared BrowserForm; the WinForms
 * timers and the control tie each instance to the thread that owns that form. Init creates the two
 * timers and the control, and Download arms the connect timer and navigates, to a cached file copy
 * when one exists. ProgressChange stops the connect timer and keeps restarting the command timer
 * and watchdog while the page advances. DocumentComplete for the top-level URL stops everything,
 * and CollectAndNotify reads text, source and links and reports Downloaded. Timer ticks and
 * navigation errors stop the control and report Timeout or Error, while other handlers cancel new
 * windows, file downloads, messages and security prompts.
 */
using System;
using System.Collections.Generic;
using csExWB;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using IfacesEnumsStructsClasses;

 namespace HarvesterBrowser
{
    public class BrowserIE : Browser
    {
        /// <summary>
        /// Time of the last progress step larger than one point.
        /// </summary>
        public DateTime LastTime;

        private BrowserForm _mainForm;

        private cEXWB _browser;
        private Timer connect;
        private Timer command;

        private Int32 _cnt;

         [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
         private static extern int SetProcessWorkingSetSize(
                 IntPtr process,
                 int minimumWorkingSetSize, int maximumWorkingSetSize);

         [DllImport("ole32.dll")]
         private static extern void CoFreeUnusedLibraries();

         /// <summary>
         /// Maps the control's ReadyState to a BrowserState when progress is recorded.
         /// </summary>
         private Dictionary<tagREADYSTATE, BrowserState> _states = new Dictionary<tagREADYSTATE, BrowserState>
         {
             {tagREADYSTATE.READYSTATE_UNINITIALIZED,BrowserState.Unknown},
             {tagREADYSTATE.READYSTATE_LOADING, BrowserState.Loading},
             {tagREADYSTATE.READYSTATE_LOADED,BrowserState.Loaded},
             {tagREADYSTATE.READYSTATE_INTERACTIVE,BrowserState.Interactive},
             {tagREADYSTATE.READYSTATE_COMPLETE, BrowserState.Complete}
         };

        public BrowserIE()
        {
        }

        /// <summary>
        /// Stops the watchdog, the control and both timers. It is called on completion, timeout,
        /// error and teardown.
        /// </summary>
        private void Stop()
        {
            watchDogStop();

            _browser.Stop();

            connect.Stop();
            command.Stop();
        }

        #region события браузера

        private void cbrowser_ProgressChanged(Object sender, ProgressChangeEventArgs e)
        {
            // Any progress shows the connection succeeded, so the connect timeout no longer
            // applies.
            connect.Stop();
            // Progress arriving after a finished page is ignored.
            if (BrowserState >= BrowserState.Downloaded)
                return;

            // For example, 512 of 1024 gives 50.0. With progressmax 0 the double division gives
            // Infinity, or NaN for 0/0, rather than an exception.
            Double percent = e.progress * 100.0 / e.progressmax;

            // Above 100% the control is stopped.
            if (percent > 100)
                _browser.Stop();


            // Only steps of more than one point count. From 40.0, a reading of 40.8 is ignored and
            // 41.5 is recorded.
            if (percent - this.Progress > 1)
            {
                LastTime = DateTime.Now;
                this.Progress = percent;
                this.BrowserState = _states[_browser.ReadyState];

                // Stopping here and restarting below resets the command countdown, so the command
                // timeout measures time without meaningful progress.
                command.Stop();
                NotifyConnectionStateChanged(BrowserState.Loading);
            }

            // Starts the command timer on the first progress event and after each reset above,
            // rearming the watchdog with it.
            if (!command.Enabled)
            {
                command.Start();
                watchDogReset();
            }
        }

        private void cbrowser_DocumentCompleted(Object sender, DocumentCompleteEventArgs e)
        {
           // A location containing about:, such as a blank start page, is ignored.
           if (_browser.LocationUrl.Contains("about:"))                               return;
            LogInfo("Downloaded", _browser.LocationUrl);
           if (_browser.ReadyState != tagREADYSTATE.READYSTATE_COMPLETE)             return;
           // DocumentComplete can also fire for frames; only the event whose URL matches the
           // top-level location counts.
           if (!e.url.Equals(_browser.LocationUrl))                                  return;
           // Prevents a second completion for the same page.
           if (BrowserState >= BrowserState.Downloaded)                              return;

           Stop();

            CollectAndNotify();
        }

        #endregion

        public void CollectAndNotify()
        {
            try
            {
                // If reading the text fails, Error is reported and caching and link collection are
                // skipped.
                _txt = _browser.GetTextMshtml();
            }
            catch (Exception)
            {
                NotifyConnectionStateChanged(BrowserState.Error);
                return;
            }

            _html = _browser.GetSourceMshtml();

            // WriteToCache itself skips file: URIs, and CachedUrl yields no file when CachePath is
            // unset.
            WriteToCache();

            _links.AddRange(_browser.GetLinksMshtml());
            NotifyConnectionStateChanged(BrowserState.Downloaded);
        }

        public override Boolean Download(Uri url, Int32 timeoutConnect, Int32 timeoutCommand)
        {
            // The base call only stores the millisecond timeouts that watchDogReset uses.
            base.Download(url, timeoutConnect, timeoutCommand);

            // Timer intervals are in milliseconds, so 15 seconds becomes 15000.
            connect.Interval = timeoutConnect * 1000;
            command.Interval = timeoutCommand * 1000;

            // Only the connect timer starts now; the command timer waits for the first progress
            // event.
            connect.Start();
            _txt = null;
            _links.Clear();

            LogInfo("Download", url.ToString());

            // Set directly, because NotifyConnectionStateChanged stores a state only when forced
            // or at or after Downloaded.
            BrowserState = BrowserState.Download;
            NotifyConnectionStateChanged(BrowserState.Download);


            _browser.Silent = true;

            _lastUrl = url.AbsoluteUri;
            var cacheFile = CachedUrl(url.AbsoluteUri);
            if (cacheFile != null && File.Exists(cacheFile))
            {                
                _browser.Navigate(new Uri("file:///" + cacheFile).AbsoluteUri, 4746);
                LogInfo("loaded_from_cache","");
            }
            else
            {
                _browser.Navigate(url.ToString());
            }
            
            return true;
        }

        /// <summary>
        /// Detaches the progress and completion handlers first so no callbacks reach a
        /// half-torn-down control. Each later step is guarded separately so one failure does not
        /// skip the rest.
        /// </summary>
        private void DisposeBrowser()
        {
            //из-за асинхронности вызовов уместно именно так пыжиться, а не использовать using

            _browser.ProgressChange -= cbrowser_ProgressChanged;
            _browser.DocumentComplete -= cbrowser_DocumentCompleted;

            try
            {
                Stop();
            }
            catch (Exception e)
            {
                exLogger.Error("Stop()", e);
            }

            try
            {
                _mainForm.Controls.Remove(_browser);
            }
            catch (Exception e)
            {
                exLogger.Error("Remove()", e);
            }

            try
            {
                _browser.Dispose();
            }
            catch(Exception e)
            {
                exLogger.Error("Dispose()", e);
            }

            _browser = null;
        }

        private void InitBrowser()
        {
            _browser = new cEXWB();

            _cnt = 1;
            _mainForm.Controls.Add(_browser);

            // Disables user input on the form.
            _mainForm.Enabled = false;

            _browser.ProgressChange += new ProgressChangeEventHandler(cbrowser_ProgressChanged);
            _browser.DocumentComplete += new DocumentCompleteEventHandler(cbrowser_DocumentCompleted);

            // The flag value is passed as is. The Download* switches turn off fetching of scripts,
            // ActiveX, frames, images, Java, sounds and video.
            _browser.WBDOCDOWNLOADCTLFLAG = 0x60088780;
            _browser.DownloadScripts = false;
            _browser.DownloadActiveX = false;
            _browser.DownloadFrames = false;
            _browser.DownloadImages = false;
            _browser.DownloadJava = false;
            _browser.DownloadSounds = false;
            _browser.DownloadVideo = false;
            _browser.Silent = true;

            // These handlers cancel new windows and file downloads, swallow UI messages, answer
            // security prompts and clear redirect targets.
            _browser.ProtocolHandlerOnResponse += new ProtocolHandlerOnResponseEventHandler(_browser_ProtocolHandlerOnResponse);
            _browser.WBEvaluteNewWindow += new EvaluateNewWindowEventHandler(_browser_WBEvaluteNewWindow);
            _browser.NavigateError += new NavigateErrorEventHandler(_browser_NavigateError);
            _browser.WBSecurityProblem += new SecurityProblemEventHandler(_browser_WBSecurityProblem);
            _browser.FileDownload += new FileDownloadEventHandler(_browser_FileDownload);
            _browser.WBDocHostShowUIShowMessage += new DocHostShowUIShowMessageEventHandler(_browser_WBDocHostShowUIShowMessage);
            _browser.UseInternalDownloadManager = false;
        }

        /// <summary>
        /// Tick handler shared by the connect and command timers.
        /// </summary>
        private void TimeOut(Object sender, EventArgs e)
        {
            Stop();
            TimeOut();
        }

        void _browser_NavigateError(Object sender, NavigateErrorEventArgs e)
        {
            Stop();
            NavigateError();
        }

        /// <summary>
        /// Marks the security prompt as handled and answers it with an abort code.
        /// </summary>
        void _browser_WBSecurityProblem(Object sender, SecurityProblemEventArgs e)
        {
            e.handled = true;
            // E_ABORT
            e.retvalue = unchecked((Int32)0x80004004);
        }

        void _browser_WBEvaluteNewWindow(Object sender, EvaluateNewWindowEventArgs e)
        {
            e.Cancel = true;
        }

        void _browser_FileDownload(Object sender, FileDownloadEventArgs e)
        {
            e.Cancel = true;
        }

        void _browser_WBDocHostShowUIShowMessage(Object sender, DocHostShowUIShowMessageEventArgs e)
        {
            e.handled = true;
        }

        void _browser_ProtocolHandlerOnResponse(Object sender, ProtocolHandlerOnResponseEventArgs e)
        {
            // Clears the redirect target reported by the protocol handler.
            e.m_RedirectedUrl = null;
        }

        /// <summary>
        /// Must run before Download, because it creates the timers and the control that Download
        /// uses.
        /// </summary>
        internal void Init(BrowserForm mainForm)
        {
            _mainForm = mainForm;

            connect = new Timer();
            // Both timers share one handler, so either one expiring reports a Timeout.
            connect.Tick += new EventHandler(TimeOut);

            command = new Timer();
            command.Tick += new EventHandler(TimeOut);

            InitBrowser();
        }

        /// <summary>
        /// Stops the current navigation without reporting any state.
        /// </summary>
        internal void Terminate()
        {
             Stop();
        }

        /// <summary>
        /// Tears down the control before disposing the timers.
        /// </summary>
        protected override void IntDispose()
        {
            DisposeBrowser();

            connect.Dispose();
            command.Dispose();
        }
    }
}
