// Stands in for csExWB's cEXWB (the embedded Internet Explorer control, not served by a registry):
// a Windows Forms control that really fetches the address it is sent to (http, https and file:)
// through TMyIEProxy's proxy, raises its events on the control's own thread, and answers from the
// fetched page through HtmlAgilityPack. It runs no scripts and shows nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using HtmlAgilityPack;
using IfacesEnumsStructsClasses;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;

namespace csExWB
{
    public class cEXWB : Control
    {
        public event ProgressChangeEventHandler ProgressChange;
        public event DocumentCompleteEventHandler DocumentComplete;
        public event NavigateErrorEventHandler NavigateError;

#pragma warning disable 67
        // Subscribed by BrowserIE; the stand-in has no pop-ups, file downloads, security prompts,
        // message boxes or protocol handlers to report, so these are never raised.
        public event ProtocolHandlerOnResponseEventHandler ProtocolHandlerOnResponse;
        public event EvaluateNewWindowEventHandler WBEvaluteNewWindow;
        public event SecurityProblemEventHandler WBSecurityProblem;
        public event FileDownloadEventHandler FileDownload;
        public event DocHostShowUIShowMessageEventHandler WBDocHostShowUIShowMessage;
#pragma warning restore 67

        /// <summary>
        /// Settings of the real control. The stand-in never downloads scripts, frames or media and
        /// never shows dialogs, so it only keeps them.
        /// </summary>
        public Boolean Silent { get; set; }
        public Int32 WBDOCDOWNLOADCTLFLAG { get; set; }
        public Boolean DownloadScripts { get; set; }
        public Boolean DownloadActiveX { get; set; }
        public Boolean DownloadFrames { get; set; }
        public Boolean DownloadImages { get; set; }
        public Boolean DownloadJava { get; set; }
        public Boolean DownloadSounds { get; set; }
        public Boolean DownloadVideo { get; set; }
        public Boolean UseInternalDownloadManager { get; set; }

        public tagREADYSTATE ReadyState { get; private set; }

        /// <summary>
        /// The address being loaded; after a redirect, where it led.
        /// </summary>
        public String LocationUrl { get; private set; }

        private Int32 _navigation;
        private volatile WebRequest _request;
        private HtmlDocument _doc;

        public cEXWB()
        {
            LocationUrl = "about:blank";
        }

        public void Navigate(String url)
        {
            Navigate(url, 0);
        }

        /// <summary>
        /// Starts fetching on a pool thread and returns. The flags (history, cache) have no meaning
        /// here: the stand-in keeps neither.
        /// </summary>
        public void Navigate(String url, Int32 flags)
        {
            Stop();

            if (!IsHandleCreated)
                CreateHandle();

            Int32 nav = _navigation;
            LocationUrl = url;
            ReadyState = tagREADYSTATE.READYSTATE_LOADING;

            ThreadPool.QueueUserWorkItem(s => Fetch(url, nav));
        }

        /// <summary>
        /// Aborts the fetch in progress; it then raises no events.
        /// </summary>
        public void Stop()
        {
            Interlocked.Increment(ref _navigation);

            var r = _request;
            if (r != null)
                r.Abort();
        }

        /// <summary>
        /// The HTML of the loaded page.
        /// </summary>
        public String GetSourceMshtml()
        {
            return Document().DocumentNode.OuterHtml;
        }

        /// <summary>
        /// The text of the page's body (or whole page) without scripts, styles and comments.
        /// </summary>
        public String GetTextMshtml()
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(GetSourceMshtml());

            foreach (var n in doc.DocumentNode.Descendants().Where(n => n.Name == "script" || n.Name == "style" || n is HtmlCommentNode).ToArray())
                n.Remove();

            var body = doc.DocumentNode.Descendants("body").FirstOrDefault() ?? doc.DocumentNode;
            return HtmlEntity.DeEntitize(body.InnerText);
        }

        /// <summary>
        /// The href of every link, made absolute against the page's address.
        /// </summary>
        public IEnumerable<String> GetLinksMshtml()
        {
            var links = new List<String>();
            var nodes = Document().DocumentNode.SelectNodes("//a[@href]");
            Uri page = new Uri(LocationUrl), link;

            if (nodes != null)
                foreach (var n in nodes)
                    if (Uri.TryCreate(page, HtmlEntity.DeEntitize(n.GetAttributeValue("href", "")), out link))
                        links.Add(link.AbsoluteUri);

            return links;
        }

        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
                Stop();

            base.Dispose(disposing);
        }

        private HtmlDocument Document()
        {
            if (_doc == null)
                throw new InvalidOperationException("No document loaded");
            return _doc;
        }

        /// <summary>
        /// Runs on a pool thread; the result goes to the control's thread.
        /// </summary>
        private void Fetch(String url, Int32 nav)
        {
            try
            {
                String html, final = url;
                Uri uri = new Uri(url);

                if (uri.IsFile)
                    html = File.ReadAllText(uri.LocalPath);
                else
                {
                    var req = WebRequest.Create(uri);
                    req.Proxy = TMyIEProxy.GetProxy(uri.Scheme);
                    _request = req;

                    using (var resp = (HttpWebResponse)req.GetResponse())
                    using (var reader = new StreamReader(resp.GetResponseStream(), String.IsNullOrEmpty(resp.CharacterSet) ? Encoding.UTF8 : Encoding.GetEncoding(resp.CharacterSet)))
                    {
                        html = reader.ReadToEnd();
                        final = resp.ResponseUri.AbsoluteUri;
                    }
                }

                OnThread(nav, () => Loaded(html, final, nav));
            }
            catch (Exception)
            {
                OnThread(nav, () =>
                {
                    ReadyState = tagREADYSTATE.READYSTATE_COMPLETE;
                    if (NavigateError != null)
                        NavigateError(this, new NavigateErrorEventArgs());
                });
            }
        }

        /// <summary>
        /// Reports the whole page as progress, then completes it, unless a handler stopped it.
        /// </summary>
        private void Loaded(String html, String url, Int32 nav)
        {
            _doc = new HtmlDocument();
            _doc.LoadHtml(html);

            LocationUrl = url;
            ReadyState = tagREADYSTATE.READYSTATE_INTERACTIVE;

            if (ProgressChange != null)
                ProgressChange(this, new ProgressChangeEventArgs(html.Length, html.Length));

            if (nav != _navigation)
                return;

            ReadyState = tagREADYSTATE.READYSTATE_COMPLETE;

            if (DocumentComplete != null)
                DocumentComplete(this, new DocumentCompleteEventArgs(url));
        }

        /// <summary>
        /// Runs the action on the control's thread if no Navigate or Stop came in between. A
        /// control already disposed gets nothing.
        /// </summary>
        private void OnThread(Int32 nav, Action action)
        {
            try
            {
                BeginInvoke((MethodInvoker)(() =>
                {
                    if (nav == _navigation)
                        action();
                }));
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
