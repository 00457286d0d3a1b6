/*
 * Downloads pages with HttpWebRequest on a dedicated background thread per browser. Download only
 * validates the URL, converts the host to its ASCII (IDN) form, stores the timeouts and signals an
 * AutoResetEvent. The loop in AsyncDownload then calls DoDownload, which reads a cached copy or
 * fetches from the server, and ParseDocument, which subclasses override to fill _html, _links and
 * _txt. A Timer aborts the request and closes the response if connecting or reading stalls.
 * Parsing is limited process-wide by a semaphore sized to the processor count, and the fetch
 * outcome is reported through state change events.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Globalization;
using System.Net;

namespace HarvesterBrowser
{
    public class BrowserBase : Browser
    {
        /// <summary>
        /// Connect and read timer for the current request. Its callback is TimeOut(Object), which
        /// is separate from the inherited TimeOut().
        /// </summary>
        private Timer _timer;

        //для асинхронного доступа - отмены тормознутых вызовов
        private HttpWebResponse _httpResp;
        private Stream _httpStream;

        private HttpWebRequest httpReq;

        protected String _asciiUrl;
        protected String _httpSource;

        /// <summary>
        /// The last page was read from the cache, not from the server.
        /// </summary>
        private Boolean _fromCache;

        /// <summary>
        /// Strips script and style blocks and HTML comments from the raw source. Singleline lets .
        /// cross newlines, and the lazy .+? stops at the first closing tag.
        /// </summary>
        private Regex _cleaner = new Regex("(\\<script(.+?)\\</script\\>)|(\\<style(.+?)\\</style\\>)|(<!--.*?-->)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Shared by all instances, so at most ProcessorCount ParseDocument calls run at once (4 on
        /// a four-core machine).
        /// </summary>
        protected static Semaphore sem = new Semaphore(Environment.ProcessorCount, Environment.ProcessorCount);

        protected Thread thread;

        protected Int32 _timeoutConnect, _timeoutCommand;

        private IdnMapping mapping = new IdnMapping();
        
        /// <summary>
        /// Download signals this to wake the worker for one fetch. It is auto-reset, so each Set
        /// lets exactly one loop iteration through.
        /// </summary>
        private AutoResetEvent wait = new AutoResetEvent(false);

        public BrowserBase()
        {
            // Each browser owns a background thread with a 1,000,000-byte stack that waits for
            // work; as a background thread it does not keep the process alive.
            thread = new Thread(AsyncDownload, 1000000)
            {
                IsBackground = true
            };

            _timer = new Timer(TimeOut, this, Timeout.Infinite, Timeout.Infinite);

            thread.Start();
        }

        public override Boolean Download(Uri url, Int32 timeoutConnect, Int32 timeoutCommand)
        {
            // Forced, so BrowserState leaves the previous page's final state.
            NotifyConnectionStateChanged(BrowserState.Download, true);

            LogInfo("Download", url.ToString());
            
            _lastUrl = url.AbsoluteUri;

            try
            {
                // IdnMapping converts non-ASCII host names; GetAscii throws on invalid labels,
                // which lands in the catch below.
                _asciiUrl = new UriBuilder(url) { Host = mapping.GetAscii(url.Host) }.Uri.AbsoluteUri;
            }
            catch
            {
                LogError("Bad URL", url.OriginalString);
                return false;
            }

            // Milliseconds, for HttpWebRequest.Timeout and ReadWriteTimeout.
            _timeoutCommand = timeoutCommand * 1000;
            _timeoutConnect = timeoutConnect * 1000;

            // Clears the previous result before the worker runs. _html keeps its old value until
            // ParseDocument replaces it.
            _txt = null;
            _links.Clear();

            // Hands the job to AsyncDownload and returns at once, before any network work.
            wait.Set();
            return true;
        }

        protected virtual Boolean DoDownload()
        {
            try
            {
                _httpStream = null;
                _httpResp = null;

                // A cached copy of the page is read in place of the server, as BrowserIE does.
                String cached = CachedUrl(_lastUrl);
                // A cached page skips the network, the content-type check and the script/style
                // cleaner.
                _fromCache = cached != null && File.Exists(cached);
                if (_fromCache)
                {
                    _httpSource = File.ReadAllText(cached, Encoding.UTF8);
                    LogInfo("loaded_from_cache", cached);
                    return true;
                }

                httpReq = (HttpWebRequest)WebRequest.Create(_asciiUrl);

                httpReq.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/535.2 (KHTML, like Gecko) Chrome/15.0.874.121 Safari/535.2";

                // At most two redirects are followed automatically.
                httpReq.MaximumAutomaticRedirections = 2;
                httpReq.AllowAutoRedirect = true;

                httpReq.Timeout = _timeoutConnect;
                httpReq.ReadWriteTimeout = _timeoutCommand;

                // No proxy is used, so requests go direct.
                httpReq.Proxy = null;

                NotifyConnectionStateChanged(BrowserState.Loading);

                // The connection is closed after each response instead of being kept for reuse.
                httpReq.KeepAlive = false;

                //защита от вылипания в ГАК в методе clientProtocol.Connect (подключение не истекает до РабТаймаут)
                _timer.Change(_timeoutConnect, _timeoutConnect);

                // Blocks until headers arrive. If the timer fires first, its Abort makes this call
                // throw a WebException.
                _httpResp = (HttpWebResponse)httpReq.GetResponse();

                
                // Any content type not starting with text (for example image/png) is rejected
                // through the WebException path.
                if (!_httpResp.ContentType.ToLower().StartsWith("text"))
                    throw new WebException("Non-html content");

                String cs = _httpResp.CharacterSet;
                Encoding enc;

                // A missing charset falls back to Encoding.Default; an unknown name makes
                // GetEncoding throw, and the general catch handles it.
                if (String.IsNullOrEmpty(cs))
                    enc = Encoding.Default;
                else
                    enc = Encoding.GetEncoding(cs);

                _httpStream = _httpResp.GetResponseStream();
                // The timer is rearmed with the command timeout for reading the body.
                _timer.Change(_timeoutCommand,_timeoutCommand);

                using (StreamReader reader = new StreamReader(_httpStream, enc))
                {
                    _httpSource = reader.ReadToEnd();
                    _httpSource = _cleaner.Replace(_httpSource, String.Empty);

                    // Not forced, so this is only broadcast. AsyncDownload sets the final
                    // Downloaded state after parsing.
                    NotifyConnectionStateChanged(BrowserState.Complete);

                    LogInfo("Downloaded", _lastUrl);
                }

                // Disarmed so TimeOut(Object) cannot fire after a finished read.
                _timer.Change(Timeout.Infinite,Timeout.Infinite);
                return true;
            }
            catch (WebException e)
            {
                // RequestCanceled comes from the timeout timer's Abort.
                if (e.Status == WebExceptionStatus.Timeout || e.Status == WebExceptionStatus.RequestCanceled)
                    TimeOut();
                else
                    NavigateError(e.Message);
            }
            catch (Exception)
            {
                NavigateError();
            }

            // A response refused above (not text, unknown charset) is closed, so its connection is
            // freed.
            if (_httpResp != null)
                _httpResp.Close();

            // The timer is disarmed on every failure path too.
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
            return false;
        }

        protected virtual void CreateBrowser()
        {
        }

        protected virtual void ParseDocument()
        {
        }

        private static Boolean SetRequestStreamWriteTimeout(Stream requestStream, Int32 timeout)
        {
            requestStream.WriteTimeout = timeout;
            requestStream.ReadTimeout = timeout;

            try
            {
                //Get type of requestStream and find m_Chunked field
                Type requestStreamType = requestStream.GetType();
                FieldInfo chunked = requestStreamType.GetField("m_Chunked", BindingFlags.Instance | BindingFlags.NonPublic);
                //Set value of m_Chunked field to true
                chunked.SetValue(requestStream, true);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Worker loop; each Download signal drives one iteration.
        /// </summary>
        private void AsyncDownload()
        {
            //для больших страниц не создавать браузер будет каждый раз

            Boolean parsed = false;

            try
            {
                while (!NeedStop)
                {
                    wait.WaitOne();
                    // Forced, so BrowserState moves off Download as soon as the worker picks up
                    // the job.
                    NotifyConnectionStateChanged(BrowserState.Loading, true);

                    // parsed is true only after a successful parse. The parser object is therefore
                    // reused after a success and recreated after any failure.
                    if (!parsed) CreateBrowser();
                    parsed = false;

                    if (DoDownload())
                    {
                        //вс-ки который можно запустить только на ограниченное число потоков
                        sem.WaitOne();

                        try
                        {
                            // Runs while holding the semaphore. An exception here is reported as a
                            // navigation error, and the parser is recreated on the next job.
                            ParseDocument();
                            // Only a page from the server goes to the cache.
                            if (CachePath != null && !_fromCache)
                                WriteToCache();
                            // Forced final state, sent only after _html, _links and _txt are
                            // filled.
                            NotifyConnectionStateChanged(BrowserState.Downloaded, true);
                            parsed = true;
                        }
                        catch
                        {
                            NavigateError();
                        }
                        finally
                        {
                            sem.Release();
                        }
                    }
                }
            }
            catch (Exception)
            {
                NavigateError();
            }
        }

        /// <summary>
        /// Timer callback on a thread-pool thread. Aborting the request and closing the stream and
        /// response makes the blocked GetResponse or read on the worker throw, and DoDownload's
        /// catches then report it.
        /// </summary>
        private void TimeOut(Object state)
        {
            httpReq.Abort();

            if (_httpStream != null)
                _httpStream.Close();

            if (_httpResp != null)
                _httpResp.Close();
        }
    }
}
