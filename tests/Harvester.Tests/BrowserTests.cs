using System;
using System.IO;
using System.Net;
using System.Threading;
using Harvester.CoreLocalization;
using HarvesterBrowser;
using Xunit;

// One test at a time: the downloads keep to their timeouts on this small machine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Harvester.Tests
{
    /// <summary>
    /// The downloaders as the program drives them: Start, Get, Download, ConnectionStateChanged,
    /// Put. One collection, since the IE proxy is process-wide.
    /// </summary>
    [Collection("Browsers")]
    public class BrowserTests : IDisposable
    {
        private readonly PageServer _server = new PageServer();
        private readonly String _page;

        public BrowserTests()
        {
            LocalizationCore.SetLocalizationEngine(new LocalizationCore());
            // The script, the HTML comment and the entity are there so the tests can check that
            // text is taken from the body only and decoded.
            _page = _server.Add("/page", "<html><head><script>var secret = 1;</script></head><body><p>Hello &amp; welcome</p><!-- remark -->"
                + "<a href=\"" + _server.Url + "a\">A</a> <a href=\"" + _server.Url + "b\">B</a></body></html>");
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        /// <summary>
        /// A pool of the kind with a state handler set before its first browser is made, as the
        /// batch learning does it.
        /// </summary>
        private sealed class Fetcher : IDisposable
        {
            public readonly IPoolBrowsers Pool;
            public Browser Browser;
            private BrowserState _last;
            private readonly AutoResetEvent _done = new AutoResetEvent(false);

            public Fetcher(String kind)
            {
                // "Agil" and "CS" pick those pools, and any other kind gives the IE pool.
                Pool = kind == "Agil" ? new PoolBrowsersAgil() : kind == "CS" ? (IPoolBrowsers)new PoolBrowsersCS() : new PoolBrowsersIE();
                Pool.ConnectionStateChanged += (s, o) =>
                {
                    // Downloaded, Error and Timeout all order at or above Downloaded. Earlier
                    // states do not wake the wait.
                    if ((BrowserState)o >= BrowserState.Downloaded)
                    {
                        _last = (BrowserState)o;
                        _done.Set();
                    }
                };
                // The handler is set before Start, so no state change after the start is missed.
                Pool.Start();
            }

            /// <summary>
            /// Gets a browser and downloads on the pool's thread, waits for a finished state and
            /// puts the browser back.
            /// </summary>
            public BrowserState Fetch(String url)
            {
                Pool.Synchronize(o =>
                {
                    Browser = Pool.Get();
                    // The connect and command timeouts are the 5 the crawl tests also use. The
                    // slow page below outlasts them.
                    Browser.Download(new Uri(url), 5, 5);
                }, null);

                // The wait has a limit, so a download that never finishes fails the test instead
                // of hanging it.
                Assert.True(_done.WaitOne(20000));
                // Putting the browser back brings Taken back to 0.
                Pool.Put(Browser);
                return _last;
            }

            public void Dispose()
            {
                Pool.Dispose();
            }
        }

        [Theory]
        [InlineData("Agil")]
        [InlineData("CS")]
        [InlineData("IE")]
        public void PoolDownloadsTextAndLinks(String kind)
        {
            var f = new Fetcher(kind);
            // f is declared outside the using, so its pool can still be checked after disposal.
            using (f)
            {
                Assert.Equal(BrowserState.Downloaded, f.Fetch(_page));
                Assert.Contains("Hello & welcome", f.Browser.lastText());
                Assert.DoesNotContain("secret", f.Browser.lastText());
                Assert.DoesNotContain("remark", f.Browser.lastText());
                Assert.Equal(new[] { _server.Url + "a", _server.Url + "b" }, f.Browser.lastLinks());
                Assert.Equal(0, f.Pool.Taken);
            }
            // Disposing ends the IE pool's own thread.
            var ie = f.Pool as PoolBrowsersIE;
            // Only the IE pool has its own thread. For the other kinds the check passes at once.
            Assert.True(ie == null || SpinWait.SpinUntil(() => !ie.IsStarted, 5000));
        }

        [Theory]
        [InlineData("Agil")]
        [InlineData("IE")]
        public void MissingPageIsErrorAndSilentPageTimesOut(String kind)
        {
            using (var f = new Fetcher(kind))
            {
                // A 404 reply ends in Error, not Downloaded.
                Assert.Equal(BrowserState.Error, f.Fetch(_server.Add("/missing", "gone", 404)));
                if (kind == "Agil")
                {
                    // A page that is not text is an error, and its connection is freed for the next.
                    ServicePointManager.FindServicePoint(new Uri(_page)).ConnectionLimit = 1;
                    _server.Pages["/image"] = new PageServer.Page { ContentType = "image/png", Body = "PNG" };
                    Assert.Equal(BrowserState.Error, f.Fetch(_server.Url + "image"));
                    // With one connection allowed to the server, this succeeds only if the image
                    // reply's connection was released.
                    Assert.Equal(BrowserState.Downloaded, f.Fetch(_page));
                }
                // The server holds this reply for 9000 ms, past the download timeouts but well
                // inside the 20 s wait.
                Assert.Equal(BrowserState.Timeout, f.Fetch(_server.Add("/slow", "late", 200, 9000)));
            }
        }

        [Theory]
        [InlineData("Agil")]
        [InlineData("IE")]
        public void PoolReadsBackFromCache(String kind)
        {
            String dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                using (var f = new Fetcher(kind))
                {
                    // The cache path is set before the first fetch, so that fetch is written to
                    // it.
                    f.Pool.CachePath = dir;
                    Assert.Equal(BrowserState.Downloaded, f.Fetch(_page));
                    Assert.Single(Directory.GetFiles(dir));

                    Assert.Equal(BrowserState.Downloaded, f.Fetch(_page));
                    // The second fetch came from the cache: the server still counts a single hit.
                    Assert.Equal(1, _server.Hits["/page"]);
                    Assert.Contains("Hello & welcome", f.Browser.lastText());
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void IEPoolFetchesThroughProxy()
        {
            using (var proxy = new HttpListener())
            {
                // The proxy listens on an unused local address.
                String url = PageServer.FreeUrl();
                proxy.Prefixes.Add(url);
                proxy.Start();
                Int32 relayed = 0;
                // The thread serves exactly one request. A request sent through a proxy names the
                // full address in RawUrl, which is fetched with no proxy so it does not loop back.
                new Thread(() =>
                {
                    var ctx = proxy.GetContext();
                    Interlocked.Increment(ref relayed);
                    byte[] body = new WebClient { Proxy = null }.DownloadData(ctx.Request.RawUrl);
                    ctx.Response.ContentType = "text/html; charset=utf-8";
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }) { IsBackground = true }.Start();

                // The proxy settings are static and are read when the IE pool is made, so they are
                // set before the Fetcher.
                PoolBrowsersProxy.Use = true;
                PoolBrowsersProxy.Type = "http";
                PoolBrowsersProxy.Address = "127.0.0.1";
                PoolBrowsersProxy.Port = new Uri(url).Port;
                try
                {
                    using (var f = new Fetcher("IE"))
                    {
                        Assert.Equal(BrowserState.Downloaded, f.Fetch(_page));
                        // One relayed request shows the page went through the proxy.
                        Assert.Equal(1, relayed);
                        Assert.Contains("Hello & welcome", f.Browser.lastText());
                    }
                }
                finally
                {
                    // These settings are process-wide, so they are cleared even on failure.
                    // Otherwise later tests would go through a closed proxy.
                    PoolBrowsersProxy.Use = false;
                    csExWB.TMyIEProxy.UnsetProxy();
                }
            }
        }

        [Fact]
        public void PoolObjectsReusesReturnedObjectsAndCountsTaken()
        {
            using (var pool = new PoolObjects<MemoryStream>(() => new MemoryStream()))
            {
                var a = pool.GetObject();
                pool.GetObject();
                Assert.Equal(2, pool.Taken);

                pool.PutObject(a);
                Assert.Equal(1, pool.Taken);
                // A returned object is handed out again before the factory makes a new one.
                Assert.Same(a, pool.GetObject());
                Assert.Equal(2, pool.Taken);
            }
        }
    }
}
