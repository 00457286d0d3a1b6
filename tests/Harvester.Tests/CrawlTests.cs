using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Harvester.core;
using Harvester.CoreLocalization;
using HarvesterBrowser;
using HarvesterCore;
using HarvesterCore.database;
using HarvesterCore.dataobjects;
using Newtonsoft.Json;
using Xunit;

namespace Harvester.Tests
{
    /// <summary>
    /// The crawl as the program runs it: a CoreInstance on a small site on 127.0.0.1 (start links
    /// to a and b, a links to c), with an e-mail and a phone mask.
    /// </summary>
    [Collection("Browsers")]
    public class CrawlTests : IDisposable
    {
        private readonly PageServer _server = new PageServer();
        private readonly CoreInstance _core = new CoreInstance();
        private readonly List<Object> _senders = new List<Object>();
        private readonly List<BrowserState> _states = new List<BrowserState>();
        private readonly AutoResetEvent _stopped = new AutoResetEvent(false);
        private Int32 _progressEvents;
        private readonly String _start;

        public CrawlTests()
        {
            LocalizationCore.SetLocalizationEngine(new LocalizationCore());
            // The relative links a and b are resolved against the start page's address.
            _start = _server.Add("/start", "<p>Write to info@example.com</p>\n<a href=\"a\">A</a> <a href=\"b\">B</a>");
            _server.Add("/a", "<p>Call +39 02 1234567 or sales@example.com</p>\n<a href=\"c\">C</a>");
            _server.Add("/b", "<p>Nothing here</p>");
            _server.Add("/c", "<p>deep@example.com</p>");
            // The masks are defined in the configuration and allowed by name in the project. Their
            // order, Email then Phone, is the order of the counts checked later.
            _core.Config.Filters.ClassifierMasks.Add(new CoreMaskConfiguration { Name = "Email", Mask = @"[\w.]+@[\w.]+\w" });
            _core.Config.Filters.ClassifierMasks.Add(new CoreMaskConfiguration { Name = "Phone", Mask = @"\+\d[\d ]+\d" });
            _core.Project.General.MasksAllow.Add("Email");
            _core.Project.General.MasksAllow.Add("Phone");
            _core.Config.Network.TimeoutConnect = _core.Config.Network.TimeoutCommand = 5;
            // Start lines are depth 0 and their links depth 1, so c, linked from a, is at depth 2
            // and is not fetched.
            _core.Project.LinkMaxDepth = 1;
            _core.OnExecutionStateChanged += (s, e) =>
            {
                lock (_senders)
                    _senders.Add(s);
                // The pools report through this event too, so only the core's own report after it
                // stops ends a run.
                if (s == _core && !_core.IsStarted)
                    _stopped.Set();
            };
            // Browser states arrive from download threads, hence the lock.
            _core.OnUrlStateChanged += (s, e) => { lock (_states) _states.Add((BrowserState)e); };
            _core.OnProgressChanged += (s, e) => Interlocked.Increment(ref _progressEvents);
            // The stat counters are static, so counts from earlier tests are cleared.
            StatList.ResetStats();
        }

        public void Dispose()
        {
            _core.Dispose();
            _server.Dispose();
        }

        private void Run(Action start)
        {
            start();
            Assert.True(_stopped.WaitOne(30000));
        }

        private String Contacts(String path)
        {
            CoreUrlBase url = _core.Database.UrlList.Single(u => u.GetUri().AbsolutePath == path);
            // Each mask gives "Name:contact;contact". A mask with no contact still appears, as
            // "Phone:".
            return String.Join(" ", url.Results().Contacts.Select(g => g.Name + ":" + String.Join(";", g.Select(c => c.Name))));
        }

        [Fact]
        public void StartCrawlsToLinkMaxDepthAndKeepsPagesWithContacts()
        {
            // The two lines that are not http addresses are skipped.
            _core.Project.UrlTxtBase = "not an address\nftp://127.0.0.1/x\n" + _start;
            // With masks required, a page with no contact is not kept, which drops b.
            _core.Project.General.MasksRequired = true;
            Run(_core.Start);

            // b has no contact, c is at depth 2.
            Assert.Equal(new[] { "/a", "/start" }, _core.Database.UrlList.Select(u => u.GetUri().AbsolutePath).OrderBy(p => p));
            Assert.Equal("Email:info@example.com Phone:", Contacts("/start"));
            Assert.Equal("Email:sales@example.com Phone:+39 02 1234567", Contacts("/a"));
            // b was downloaded once even though it was not kept.
            Assert.Equal(1, _server.Hits["/b"]);
            Assert.False(_server.Hits.ContainsKey("/c"));
            Assert.Equal(_start, _core.Database.UrlList.Single(u => u.Depth == 1).FirstParent.Url);
            // Three pages were downloaded (start, a and b), and two links followed (a and b).
            Assert.Equal(3, _core.CoreStat.GetStatValue("PagesCount").Value);
            Assert.Equal(2, _core.CoreStat.GetStatValue("LinksCount").Value);
            // Email matched info and sales, Phone matched one number.
            Assert.Equal(new[] { 2, 1 }, _core.Project.General.MasksAllow.Select(m => m.Count));
            Assert.Equal(100, _core.Project.Progress);
            Assert.Equal(3, _progressEvents);
            Assert.Equal(3, _states.Count(s => s == BrowserState.Downloaded));
            Assert.Contains(_senders, s => s is IPoolBrowsers);
            // The core reports once when it starts and once when it stops.
            Assert.Equal(2, _senders.Count(s => s == _core));
        }

        [Fact]
        public void RegionsTagAndDeniedCategoriesDropPages()
        {
            _core.Project.UrlTxtBase = _start;
            _core.Config.Filters.ClassifierRegions.Add(new CoreRegionConfiguration { Name = "Italy", Mask = @"\+39" });
            _core.Config.Filters.ClassifierRegions.Add(new CoreRegionConfiguration { Name = "Spain", Mask = @"\+34" });
            _core.Project.General.RegionsAllow.Add("Italy");
            _core.Project.General.RegionsEnabled = _core.Project.General.CategoriesEnabled = true;
            ResolverBayes bayes = new ResolverBayes(_core.Config.Filters);
            // Contacts is taught the words of start and a, Empty those of b. Empty is denied, and
            // a 60% minimum decides a page's category.
            bayes.TeachCategory("Contacts", new StringReader("write to info example com a b call 39 02 1234567 or sales c"));
            bayes.TeachCategory("Empty", new StringReader("nothing here nothing"));
            _core.Project.General.CategoriesDeny.Add("Empty");
            _core.Config.Filters.ClassifierCategories.MinPercent = 60;
            Run(_core.Start);

            // b scores as Empty and is dropped. The list keeps the order of visits.
            Assert.Equal(new[] { "/start", "/a" }, _core.Database.UrlList.Select(u => u.GetUri().AbsolutePath));
            Assert.Equal(new[] { "Italy" }, _core.Database.UrlList[1].Results().Regions);
            Assert.Equal(new[] { "Contacts" }, _core.Database.UrlList[1].Results().Categories);
            // Italy matched on one page. Spain is not allowed, so it is not counted.
            Assert.Equal(1, _core.Project.General.RegionsAllow.Single().Count);
        }

        [Fact]
        public void LinkMaxCountBoundsTheLinkedPages()
        {
            _core.Project.UrlTxtBase = _start;
            _core.Project.LinkMaxDepth = 2;
            // Depth 2 would reach c, but only one link of all those found is followed.
            _core.Project.LinkMaxCount = 1;
            Run(_core.Start);

            Assert.Equal(2, _core.Database.UrlList.Count);
            Assert.Equal(1, _core.CoreStat.GetStatValue("LinksCount").Value);
        }

        [Fact]
        public void StopKeepsProgressAndContinueGoesOnFromIt()
        {
            String b = _server.Url + "b", c = _server.Url + "c";
            _core.Project.UrlTxtBase = _start + "\n" + b + "\n" + c;
            _core.Project.LinkMaxDepth = 0;
            // One thread, so stopping after the first page leaves b and c unvisited.
            _core.Config.System.ThreadsCount = 1;
            // Stop is called from inside the first progress report.
            EventHandler<Object> stop = (s, e) => _core.Stop();
            _core.OnProgressChanged += stop;
            Run(_core.Start);
            _core.OnProgressChanged -= stop;

            // One of three start lines done gives 100 / 3.
            Assert.Equal(100.0 / 3, _core.Project.Progress, 6);
            Assert.False(_server.Hits.ContainsKey("/b"));

            Run(_core.Continue);
            Assert.Equal(new[] { _start, b, c }, _core.Database.UrlList.Select(u => u.Url));
            // Continue goes on from the saved progress and does not fetch start again.
            Assert.Equal(1, _server.Hits["/start"]);
            Assert.Equal(100, _core.Project.Progress);

            // From the top again (the progress bar dragged back): no page is kept or counted twice,
            // and the links of the pages kept before are followed.
            _core.Project.Progress = 0;
            _core.Project.LinkMaxDepth = 1;
            Run(_core.Continue);
            Assert.Equal(new[] { _start, b, c, _server.Url + "a" }, _core.Database.UrlList.Select(u => u.Url));
            // Start, b, c and a are each counted once, although start was fetched a second time.
            Assert.Equal(4, _core.CoreStat.GetStatValue("PagesCount").Value);
            Assert.Equal(2, _server.Hits["/start"]);
        }

        [Fact]
        public void ConnectionsGiveEachBrowserItsOwnRowWhileThreadsReport()
        {
            // The main window's list of connections, as it is joined to the core's browser states.
            var connections = new ConnectionsList();
            // This is the window's private handler, called here as the core's event would call it.
            var urlStateChanged = (EventHandler<Object>)Delegate.CreateDelegate(typeof(EventHandler<Object>), connections,
                typeof(ConnectionsList).GetMethod("UrlStateChanged", BindingFlags.NonPublic | BindingFlags.Instance));
            Browser[] browsers = Enumerable.Range(0, 1000).Select(i => new Browser()).ToArray();
            // Four threads each report every fourth browser, all at once.
            Thread[] threads = Enumerable.Range(0, 4).Select(t => new Thread(() =>
            {
                for (Int32 i = t; i < browsers.Length; i += 4)
                    urlStateChanged(browsers[i], BrowserState.Created);
            })).ToArray();
            Array.ForEach(threads, t => t.Start());
            Array.ForEach(threads, t => t.Join());

            // Each browser got its own Id from 0 to 999, with none repeated under concurrent
            // reports.
            Assert.Equal(Enumerable.Range(0, 1000), browsers.Select(b => b.Id).OrderBy(id => id));
            // One row per browser.
            Assert.Equal(1000, connections.Distinct().Count());
        }

        [Fact]
        public void FrozenStatsCountNothingAndResetKeepsTheCounters()
        {
            BayesClassifier.IItemValue pages = _core.CoreStat.GetStatValue("PagesCount");
            StatList.Add(typeof(CoreStat), "PagesCount", 2);
            StatList.Frozen = true;
            // While frozen, additions are ignored.
            StatList.Add(typeof(CoreStat), "PagesCount", 1);
            Assert.Equal(2, pages.Value);
            // The program's Start: the counters it holds start again from zero.
            StatList.ResetStats();
            StatList.Add(typeof(CoreStat), "PagesCount", 1);
            // The object read before the reset sees the new count: the counters are reset, not
            // replaced.
            Assert.Equal(1, pages.Value);
        }

        [Fact]
        public void DatabaseFileGivesBackTheResults()
        {
            String path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json.db");
            // The page has depth 1, with start as its parent.
            CoreUrlBase start = DaoUrl.GetInstance("http://www.shop.example.com/"), page = new CoreUrlBase(new Uri("http://example.com/p"), 1, start);
            page.Results().Regions.Add("North");
            page.Results().Categories.Add("Shops");
            page.Results().Contacts.Add(new CoreUrlContacts { Name = "Email", Items = { new CoreUrlContact { Name = "a@example.com" } } });
            CoreDatabase db = _core.Database;
            try
            {
                db.UrlList.Clear();
                db.UrlList.Add(start);
                // Nothing is written while the database is bound to no file.
                Assert.False(start.Results().IsWritten);
                db.SaveAs(path);
                // From now on the file follows the list.
                db.UrlList.Add(page);
                Assert.True(page.Results().IsWritten);
                String saved = JsonConvert.SerializeObject(db.UrlList);

                db.Read(path, null);
                // Reading the file back gives the same list, parents and domains included, all
                // marked written.
                Assert.Equal(saved, JsonConvert.SerializeObject(db.UrlList));
                Assert.True(db.UrlList.All(u => u.Results().IsWritten));
                Assert.Equal("example.com", db.UrlList[1].FirstParent.Domain.Value);
                Assert.Equal("com", db.UrlList[1].Domain.Zone.Value);

                db.UrlList.Clear();
                db.Read(path, null);
                // Clearing the list also cleared the file, so reading it gives nothing.
                Assert.Empty(db.UrlList);
            }
            finally
            {
                // A missing file: the list is empty and bound to no file again.
                db.Read(null, null);
                File.Delete(path);
            }
        }
    }
}
