using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Harvester.Tests
{
    /// <summary>
    /// Test web server on 127.0.0.1 at a free port. It answers each path in Pages (status, content
    /// type, body, optional delay before answering), 404 for any other path, and counts requests per
    /// path in Hits.
    /// </summary>
    public sealed class PageServer : IDisposable
    {
        public sealed class Page
        {
            public Int32 Status = 200;
            public String ContentType = "text/html; charset=utf-8";
            public String Body = "";
            public Int32 DelayMs;
        }

        public readonly ConcurrentDictionary<String, Page> Pages = new ConcurrentDictionary<String, Page>();
        public readonly ConcurrentDictionary<String, Int32> Hits = new ConcurrentDictionary<String, Int32>();

        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// The server's root, e.g. "http://127.0.0.1:41234/".
        /// </summary>
        public readonly String Url;

        public PageServer()
        {
            Url = FreeUrl();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// A root address on 127.0.0.1 at a port free just now.
        /// </summary>
        public static String FreeUrl()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Int32 port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        /// <summary>
        /// Adds a page and gives its full address.
        /// </summary>
        public String Add(String path, String body, Int32 status = 200, Int32 delayMs = 0)
        {
            Pages[path] = new Page { Body = body, Status = status, DelayMs = delayMs };
            return Url + path.TrimStart('/');
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(s => Answer(ctx));
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            String path = ctx.Request.Url.AbsolutePath;
            Hits.AddOrUpdate(path, 1, (k, n) => n + 1);

            Page page;
            if (!Pages.TryGetValue(path, out page))
                page = new Page { Status = 404, Body = "Not found" };

            try
            {
                Thread.Sleep(page.DelayMs);
                byte[] body = Encoding.UTF8.GetBytes(page.Body);
                ctx.Response.StatusCode = page.Status;
                ctx.Response.ContentType = page.ContentType;
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception)
            {
                // The client gave up first.
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
