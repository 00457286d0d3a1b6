using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Harvester.CoreLocalization;
using Harvester.Logger;
using HarvesterBrowser;
using HarvesterCore.activation;
using HarvesterCore.database;
using HarvesterCore.dataobjects;
using NLog;

namespace HarvesterCore
{
    /// <summary>
    /// The crawl. Start goes through the start list (CoreProject.UrlTxtBase) from its top,
    /// Continue from the line CoreProject.Progress gives; each start address is downloaded through
    /// a PoolBrowsersIE, at most Config.System.ThreadsCount pages at once, and its links are
    /// followed within the project's depth, count and filter. Every downloaded page goes through
    /// the allowed masks, regions and categories, and a kept page goes into Database.UrlList.
    /// PagesCount counts the downloaded pages, kept or not; LinksCount the links taken to follow.
    /// The pool and every browser event live on the pool's thread; the crawl's own state is guarded
    /// by a lock that is never held while an event is raised.
    /// </summary>
    public class CoreInstance : IDisposable
    {
        private readonly Object _lock = new Object();

        private PoolBrowsersIE _pool;

        private Logger _log;

        private String[] _lines = new String[0];

        /// <summary>
        /// The next start line to take.
        /// </summary>
        private Int32 _next;

        /// <summary>
        /// Start addresses whose pages are not all done, in start list order.
        /// </summary>
        private readonly List<CoreUrlBase> _active = new List<CoreUrlBase>();

        private readonly Queue<CoreUrlBase> _links = new Queue<CoreUrlBase>();

        private readonly HashSet<String> _visited = new HashSet<String>();

        /// <summary>
        /// Browsers downloading for this run. A browser event from an earlier run finds its browser
        /// missing and is ignored.
        /// </summary>
        private readonly HashSet<Browser> _downloading = new HashSet<Browser>();

        private Int32 _linked;

        private ResolverBayes _bayes;

        public event EventHandler<Object> OnExecutionStateChanged;

        public event EventHandler<Object> OnProgressChanged;

        public event EventHandler<Object> OnAuthStateChanged;

        /// <summary>
        /// Every state change of a browser: the browser is the sender, its BrowserState the
        /// argument.
        /// </summary>
        public event EventHandler<Object> OnUrlStateChanged;

        public CoreConfiguration Config { get; set; }

        public CoreProject Project { get; set; }

        public CoreStat CoreStat { get; private set; }

        public CoreDatabase Database
        {
            get { return CoreProject.Database; }
        }

        public Boolean IsStarted { get; private set; }

        /// <summary>
        /// The licence check's state, which OnAuthStateChanged follows.
        /// </summary>
        public CoreAuthorize.AuthState AuthState
        {
            get { return CoreAuthorize.State; }
        }

        public Boolean IsActivated
        {
            get { return CoreAuthorize.IsActivated; }
        }

        /// <summary>
        /// The name of the RichLoggers log the crawl writes to.
        /// </summary>
        public String LogCommonName
        {
            set { _log = RichLoggers.GetLogger(value); }
        }

        public CoreInstance()
        {
            Config = new CoreConfiguration();
            Project = new CoreProject();
            CoreStat = new CoreStat();
            _log = RichLoggers.GetLogger(GetType().Name);
            CoreAuthorize.StateChanged += AuthStateChanged;
            // The licence is checked as the core is made, so the program shows the state from its
            // start (AppViewModel runs its auth handler once right after making the core).
            Config.Activation.Activate();
        }

        private void AuthStateChanged(Object sender, Object state)
        {
            Raise(OnAuthStateChanged, this, state);
        }

        /// <summary>
        /// Crawls the start list from its top. The results of an earlier crawl and the counts of
        /// the allowed masks and regions are cleared here: the program clears only its own view of
        /// the results, which follows Database.UrlList one way.
        /// </summary>
        public void Start()
        {
            Database.UrlList.Clear();
            foreach (CoreProjectCollStat stat in Project.General.MasksAllow.Concat(Project.General.RegionsAllow))
                stat.Count = 0;
            Begin(0);
        }

        /// <summary>
        /// Crawls on from the start line Project.Progress gives, keeping the results.
        /// </summary>
        public void Continue()
        {
            Begin(Project.Progress);
        }

        /// <summary>
        /// Ends the downloads. Progress stays at the first start line not done, so Continue takes
        /// it again.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                if (!IsStarted)
                    return;
                IsStarted = false;
                _downloading.Clear();
            }
            _pool.StopDownloads();
            RaiseExecutionStateChanged();
        }

        private void Begin(Double progress)
        {
            if (_pool == null)
            {
                _pool = new PoolBrowsersIE();
                _pool.ConnectionStateChanged = BrowserStateChanged;
                _pool.ExecutionStateChanged = (sender, e) => Raise(OnExecutionStateChanged, sender, e);
            }
            lock (_lock)
            {
                if (IsStarted)
                    return;
                _lines = (Project.UrlTxtBase ?? "").Split('\n');
                _next = (Int32)Math.Round(progress * _lines.Length / 100);
                _active.Clear();
                _links.Clear();
                _visited.Clear();
                _downloading.Clear();
                _linked = 0;
                _bayes = new ResolverBayes(Config.Filters);
                IsStarted = true;
            }
            RaiseExecutionStateChanged();
            _pool.Start();
            _pool.Synchronize(Pump, null);
        }

        /// <summary>
        /// Runs on the pool's thread: starts downloads while fewer than ThreadsCount run, links
        /// first, then the next start line. With nothing left to start or running, the crawl ends.
        /// </summary>
        private void Pump(Object state)
        {
            while (true)
            {
                CoreUrlBase url;
                lock (_lock)
                {
                    if (!IsStarted || _downloading.Count >= Config.System.ThreadsCount)
                        return;
                    url = NextUrl();
                    if (url == null && _downloading.Count > 0)
                        return;
                    if (url == null)
                    {
                        IsStarted = false;
                        Project.Progress = 100;
                        break;
                    }
                }
                // Taken outside the lock: a new browser raises Created at once. After a Stop in
                // between, the pool's Terminate puts the browser back.
                Browser browser = _pool.Get();
                lock (_lock)
                {
                    if (!IsStarted)
                        return;
                    browser.UserData = url;
                    _downloading.Add(browser);
                }
                browser.Download(url.GetUri(), Config.Network.TimeoutConnect, Config.Network.TimeoutCommand);
            }
            RaiseExecutionStateChanged();
        }

        /// <summary>
        /// A queued link, else the next start line that is an http(s) address; null when there is
        /// neither.
        /// </summary>
        private CoreUrlBase NextUrl()
        {
            if (_links.Count > 0)
                return _links.Dequeue();
            while (_next < _lines.Length)
            {
                Int32 line = _next++;
                Uri uri = DaoUrl.ValidateUrlUri(_lines[line]);
                if (uri != null && _visited.Add(uri.AbsoluteUri))
                {
                    CoreUrlBase url = new CoreUrlBase(uri, 0, null) { Line = line, Pending = 1 };
                    _active.Add(url);
                    return url;
                }
            }
            return null;
        }

        private void BrowserStateChanged(Object sender, Object state)
        {
            Raise(OnUrlStateChanged, sender, state);
            if ((BrowserState)state < BrowserState.Downloaded)
                return;
            Browser browser = (Browser)sender;
            lock (_lock)
            {
                if (!_downloading.Remove(browser))
                    return;
            }
            CoreUrlBase url = browser.UrlBase();
            String text = browser.lastText(), html = browser.lastHtml();
            List<String> links = browser.lastLinks().ToList();
            _pool.Put(browser);
            if ((BrowserState)state == BrowserState.Downloaded)
                Process(url, text ?? "", html ?? "", links);
            lock (_lock)
            {
                CoreUrlBase first = url.FirstParent ?? url;
                if (--first.Pending == 0)
                    _active.Remove(first);
                Project.Progress = (_active.Count > 0 ? _active[0].Line : _next) * 100.0 / _lines.Length;
            }
            Raise(OnProgressChanged, this, null);
            _pool.Synchronize(Pump, null);
        }

        /// <summary>
        /// Finds the page's contacts, regions and categories, keeps it when the project's filters
        /// let it through, counts it, and queues its links. A page already in the results, as one
        /// that Continue takes again, is neither kept nor counted again.
        /// </summary>
        private void Process(CoreUrlBase url, String text, String html, List<String> links)
        {
            CoreProjectGeneral general = Project.General;
            CoreUrlResults results = url.Results();
            // One contact group per allowed mask, in the allowed order; a mask whose expression
            // does not compile finds nothing.
            foreach (CoreProjectCollStat allowed in general.MasksAllow.ToList())
            {
                CoreMaskConfiguration mask = Config.Filters.ClassifierMasks.FirstOrDefault(m => m.Name == allowed.Name);
                if (mask == null)
                    continue;
                CoreUrlContacts contacts = new CoreUrlContacts { Name = mask.Name };
                try
                {
                    contacts.Items.AddRange(new ResolverMask(mask, html).process(text).Select(m => new CoreUrlContact { Name = m.Value }));
                }
                catch (ArgumentException)
                {
                }
                results.Contacts.Add(contacts);
            }
            Boolean keep = !general.MasksRequired || results.Contacts.Any(c => c.Count > 0);
            if (general.RegionsEnabled)
                results.Regions.AddRange(ResolverRegion.Find(Config.Filters.ClassifierRegions, text).Where(n => general.RegionsAllow.Any(a => a.Name == n)));
            if (general.CategoriesEnabled)
            {
                lock (_bayes)
                    results.Categories.AddRange(_bayes.Analyze(new StringReader(text)));
                keep &= !results.Categories.Any(general.CategoriesDeny.Contains)
                    && (general.CategoriesAllow.Count == 0 || results.Categories.Any(general.CategoriesAllow.Contains));
            }
            Boolean known = Database.UrlList.Any(u => u.Url == url.Url);
            if (!known)
                StatList.Add(typeof(CoreStat), "PagesCount", 1);
            if (keep && !known)
            {
                // Each allowed mask and region counts the kept pages it was found on.
                foreach (CoreUrlContacts contacts in results.Contacts.Where(c => c.Count > 0))
                {
                    general.MasksAllow.First(s => s.Name == contacts.Name).Count++;
                    StatList.Add(typeof(CoreMaskConfiguration), contacts.Name, contacts.Count);
                }
                foreach (String region in results.Regions)
                {
                    general.RegionsAllow.First(s => s.Name == region).Count++;
                    StatList.Add(typeof(CoreRegionConfiguration), region, 1);
                }
                foreach (String category in results.Categories)
                    StatList.Add(typeof(ResolverCategory), category, 1);
                Database.UrlList.Add(url);
                _log.Info(LocalizationCore.GetLocString("Result") + " " + url.Url);
            }
            Int32 linked = 0;
            lock (_lock)
            {
                if (IsStarted && url.Depth < Project.LinkMaxDepth)
                {
                    CoreUrlBase first = url.FirstParent ?? url;
                    foreach (Uri uri in links.Select(DaoUrl.ValidateUrlUri).Where(u => u != null))
                    {
                        if (_linked >= Project.LinkMaxCount)
                            break;
                        CoreUrlBase found = new CoreUrlBase(uri, url.Depth + 1, first);
                        if ((Project.LinkFilter == LinkFilterType.SameDomain && found.Domain.Value != first.Domain.Value) || !_visited.Add(uri.AbsoluteUri))
                            continue;
                        _links.Enqueue(found);
                        first.Pending++;
                        _linked++;
                        linked++;
                    }
                }
            }
            StatList.Add(typeof(CoreStat), "LinksCount", linked);
        }

        private void RaiseExecutionStateChanged()
        {
            Raise(OnExecutionStateChanged, this, null);
        }

        private static void Raise(EventHandler<Object> handler, Object sender, Object e)
        {
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Stops the crawl and disposes the pool.
        /// </summary>
        public void Dispose()
        {
            CoreAuthorize.StateChanged -= AuthStateChanged;
            Stop();
            if (_pool != null)
                _pool.Dispose();
            _pool = null;
        }

        /// <summary>
        /// Flushes and closes the logs at the program's end.
        /// </summary>
        public static void ShutDown()
        {
            LogManager.Shutdown();
        }
    }
}
