/*
 * Teaches text categories in a batch from lists of web addresses, then can prune the learned
 * words. A BackgroundWorker reads every *.txt file under CategoriesBase; each file names a
 * category and each line holds an address. It samples the lines and hands each valid address to a
 * browser pool. The pool's ConnectionStateChanged events put downloaded text into a shared bag,
 * which the worker drains into the parent's CategoryTeach. Post-processing, run on demand or after
 * a batch that was not stopped, removes rare words per category and then deletes words found in
 * too many categories. IsActive is the stop flag that the loops and handlers check.
 */
using System;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using BayesClassifier;
using Caliburn.Micro;
using Gma.CodeCloud.Base.TextAnalyses.Processing;
using Harvester.CoreLocalization;
using HarvesterBrowser;
using HarvesterCore;
using HarvesterCore.database;

namespace Harvester.Windows
{
    public class PConfigCategoriesBatchModel : ConfigApplicationViewModelBase, System.IDisposable
    {
        private PConfigCategoriesViewModel _configCategoriesViewModel;

        /// <summary>
        /// Created with the model and subscribed to in the constructor, so the same pool and
        /// handler serve every run; Start and StopDownloads begin and end a run, and Dispose
        /// releases the pool.
        /// </summary>
        private readonly IPoolBrowsers browserPool = new PoolBrowsersAgil();
        /// <summary>
        /// Finished pages waiting to be taught: ConnectionStateChanged adds them and TeachCategory
        /// takes them. A ConcurrentBag lets both sides work without locks and keeps no order.
        /// </summary>
        private readonly ConcurrentBag<DownloadTask> downloads = new ConcurrentBag<DownloadTask>();

        /// <summary>
        /// Replaced by a fresh BackgroundWorker on each start, so DoWork and ProgressChanged belong
        /// to the latest run.
        /// </summary>
        private BackgroundWorker worker;
        private bool _isActive;
        private bool _disposed;

        private double _angle;
        [DataMember]
        public string CategoriesBase { get; set; }

        [DataMember]
        public string CachePath { get; set; }

        [DataMember]
        public bool UseCache { get; set; }

        [DataMember]
        public bool AutoPostProcess { get; set; }

        public bool IsError { get; set; }

        /// <summary>
        /// Goes up by one for each browser state event and each phrase examined in post-processing;
        /// nothing in this class reads it back, only its change notification goes out.
        /// </summary>
        public double Angle
        {
            get
            {
                return _angle;
            }
            set
            {
                _angle = value;
                NotifyOfPropertyChange(() => Angle);
            }
        }
        public bool IsNotActive
        {
            get { return !_isActive; }
        }
        public string LogCommonName
        {
            get { return Log.Name; }
        }
        /// <summary>
        /// Setting false from any path, including read errors and normal ends, logs the localized
        /// stopped message. StopProcessing writes the field directly and skips the log and
        /// notifications until the worker sets the property.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                if (!value) Log.Info(LocalizationCore.GetLocString("Process") + ":" + LocalizationCore.GetLocString("Stopped"));
                NotifyOfPropertyChange(() => IsActive);
                NotifyOfPropertyChange(() => IsNotActive);
            }
        }

        public double Progress { get; set; }

        public PConfigCategoriesBatchModel(PConfigCategoriesViewModel pConfigCategoriesViewModel)
        {
            _configCategoriesViewModel = pConfigCategoriesViewModel;
            browserPool.ConnectionStateChanged += ConnectionStateChanged;
        }

        /// <summary>
        /// Only clears the flag and stops the pool's downloads; the worker sees the flag at its
        /// next check and ends through its normal path, where IsActive = false logs and notifies.
        /// </summary>
        public void StopProcessing()
        {
            _isActive = false;
            browserPool.StopDownloads();
        }

        /// <summary>
        /// The pool is started before the worker because the work hands addresses to it at once.
        /// </summary>
        public void StartProcessing()
        {
            Log.Info(LocalizationCore.GetLocString("Batch learning") + ":" + LocalizationCore.GetLocString("Started"));
            CoreUtils.LastErrorClear();
            browserPool.Start();
            worker = new BackgroundWorker();
            worker.DoWork += DoPreprocessWork;
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += worker_ProgressChanged;
            IsActive = true;
            // Started last: the work reports progress and stops as soon as it finds IsActive false.
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// IsActive is set before the worker starts because DoPostprocessWork returns as soon as it
        /// sees the flag false inside its comparison loop.
        /// </summary>
        public void StartPostProcessing()
        {
            IsActive = true;
            worker = new BackgroundWorker();
            worker.DoWork += DoPostprocessWork;
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += worker_ProgressChanged;
            Log.Info(LocalizationCore.GetLocString("Post process") + ":" + LocalizationCore.GetLocString("Started"));
            worker.RunWorkerAsync();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Clears the run flag so the loops end, then disposes the browser pool; the disposing
        /// argument is not consulted.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _isActive = false;
                browserPool.Dispose();
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the synchronization context that was current when
        /// RunWorkerAsync was called; Progress is an auto-property, so the change is announced by
        /// hand.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Progress = e.ProgressPercentage;
            NotifyOfPropertyChange(() => Progress);
        }

        private void DoPreprocessWork(object sender, DoWorkEventArgs e)
        {
            // The fixed seed picks the same lines on each run for the same files and limit.
            Random rnd = new Random(123);
            FileInfo[] files;
            try
            {
                DirectoryInfo folder = new DirectoryInfo(CategoriesBase);
                files = folder.GetFiles("*.txt");
            }
            catch
            {
                // A missing or unreadable folder ends the run before any download: the error is
                // recorded, IsActive false logs the stop, and the log is passed to Utils.IsError.
                CoreUtils.LastError("CategoriesBase", "read", CategoriesBase);
                IsActive = false;
                Utils.IsError(Log);
                return;
            }
            if (UseCache)
            {
                try
                {
                    // Trial write of an empty test.tst into the cache folder; a failure stops the
                    // run the same way as an unreadable base folder.
                    File.WriteAllText(CoreWorkspace.GetFile(CachePath) + "\\test.tst","");
                }
                catch
                {
                    CoreUtils.LastError("CachePath", "write", CachePath);
                    IsActive = false;
                    Utils.IsError(Log);
                    return;
                }
            }
            // Set after the trial write, which reports a missing cache path.
            browserPool.CachePath = UseCache ? CoreWorkspace.GetFile(CachePath) : null;
            int fileCount = files.Count();
            for (int index = 0; index < fileCount && IsActive; index++)
            {
                FileInfo fileItem = files[index];
                // Progress is the share of files started, e.g. four files give 0, 25, 50 and 75;
                // 100 is never reported.
                worker.ReportProgress(index * 100 / fileCount);
                try
                {
                    string[] lines = File.ReadAllLines(fileItem.FullName, Encoding.Default);
                    // A limit of zero or less is replaced by the first file's line count and
                    // written into config, so it stays the limit for later files and later runs.
                    if (config.Filters.ClassifierCategories.MaxBachDocuments <= 0)
                    {
                        config.Filters.ClassifierCategories.MaxBachDocuments = lines.Count();
                    }
                    // A list shorter than the limit takes each of its lines once.
                    int count = Math.Min(lines.Count(), config.Filters.ClassifierCategories.MaxBachDocuments);
                    int portion = lines.Count() / count;
                    for (int i = 0; i < count; i++)
                    {
                        string doc = lines[i * portion + rnd.Next(portion)];
                        // Lines for which DaoUrl.ValidateUrlUri returns null are skipped without a
                        // log entry.
                        var uri = DaoUrl.ValidateUrlUri(doc);
                        if (uri != null)
                        {
                            // Throttle: while more browsers are taken than ThreadsCount, finished
                            // pages are taught here on the worker thread.
                            TeachWhileTaken(config.System.ThreadsCount);
                            // The category name is the file name without its extension; it travels
                            // with the address in the task that Download stores on the browser.
                            browserPool.Synchronize(Download, new DownloadTask(uri, Path.GetFileNameWithoutExtension(fileItem.Name)));
                        }
                    }
                }
                catch
                {
                    // Covers any failure for this file, including reading, sampling and the
                    // teaching done while throttling; the loop goes on with the next file.
                    Log.Error(LocalizationCore.GetLocString("read") + ':' + fileItem.FullName);
                }
            }
            // Every address is handed out: the downloads still running are waited for and taught.
            TeachWhileTaken(0);
            // Takes the pages that arrived after the last check. It does not test IsActive, so a
            // stopped run still teaches what is already in the bag.
            TeachCategory();
            // A run that was not stopped goes on to post-processing when AutoPostProcess is on.
            // StartPostProcessing runs on the UI thread, so its BackgroundWorker raises
            // ProgressChanged there.
            if (_isActive && AutoPostProcess)
            {
                // IsActive stays true across the hand-over, so no stopped message is logged
                // between the two phases.
                Execute.OnUIThread(StartPostProcessing);
            }
            else
            {
                IsActive = false;
            }
        }

        private void DoPostprocessWork(object sender, DoWorkEventArgs e)
        {
            // Maps each word judged common to the number of categories it was found in; a word
            // already recorded is not checked again for later categories.
            Dictionary<string, int> wordCategories = new Dictionary<string, int>();
            int catCount = ((PConfigCategoriesViewModel)_parentModel).CategoriesList.Count;
            for (int step = 0; step < catCount; step++)
            {
                Category cat = (Category)((PConfigCategoriesViewModel)_parentModel).CategoriesList[step];
                // Rare words have at least one document but fewer than MinDocumentsHaveWord times
                // the category's TotalDocs. For example, if that product is 2, a word seen in one
                // document is dropped. Words with zero Docs are kept.
                var rareWords = cat.storage.Phrases
                    .Where(phrase => phrase.Value.Docs > 0 && phrase.Value.Docs < config.Filters.ClassifierCategories.MinDocumentsHaveWord * cat.TotalDocs)
                    .Select(phrase => phrase.Key)
                    .ToList();
                if (rareWords.Count > 0)
                {
                    Log.Info(cat.Name + ":" + LocalizationCore.GetLocString("Removed rare words") + " " + rareWords.Count);
                    foreach (string word in rareWords)
                    {
                        cat.storage.Phrases.Remove(word);
                    }
                }
                // Progress per category, e.g. four categories give 0, 25, 50 and 75.
                worker.ReportProgress(step * 100 / catCount);
                foreach (var phrase in cat.storage.Phrases)
                {
                    // Words with no documents and words already recorded as common are skipped.
                    if (phrase.Value.Docs <= 0 || wordCategories.ContainsKey(phrase.Key)) continue;
                    Angle += 1;
                    var value = (double)phrase.Value.Count / cat.TotalWords;
                    double valueMax = value;
                    // Starts at one for the category itself and goes up by one for each other
                    // category holding the word, whatever that entry's Docs is.
                    int countCats = 1;
                    foreach (Category catIn in ((PConfigCategoriesViewModel)_parentModel).CategoriesList)
                    {
                        if(cat.Equals(catIn)) continue;
                        // A stop here returns before CommonDeleteWords, so no common words are
                        // deleted, while rare words already removed stay removed.
                        if(!IsActive)
                        {
                            IsActive = false;
                            return;
                        }
                        PhraseCount phraseIn;
                        if (catIn.storage.Phrases.TryGetValue(phrase.Key, out phraseIn))
                        {
                            if (phraseIn.Docs == 0)
                            {
                                valueMax = double.PositiveInfinity;
                            }
                            countCats++;
                            double valueIn = (double)phraseIn.Count/catIn.TotalWords;
                            if (valueIn > valueMax)
                            {
                                valueMax = valueIn;
                            }
                            else if(valueIn < value)
                            {
                                value = valueIn;
                            }
                        }
                    }
                    // A word is common when it is in more categories than catCount times
                    // MaxCategoriesHaveWord; e.g. 5 categories and a product of 2.5 need the word
                    // in 3 or more.
                    if (countCats > catCount * config.Filters.ClassifierCategories.MaxCategoriesHaveWord)
                    {
                        wordCategories.Add(phrase.Key, countCats);
                    }
                }
            }
            var words = new ItemValuesList();
            foreach (var item in wordCategories)
            {
                words.Add(new Word(item.Key, item.Value));
            }
            // Deletion and the excluded-list refresh run on the worker thread through the
            // categories view model given to the constructor.
            _configCategoriesViewModel.CommonDeleteWords(words, true);
            _configCategoriesViewModel.RefreshExcluded(false);
            Log.Info(LocalizationCore.GetLocString("Removed common words") + " " + wordCategories.Count);
            // Ends the run; the setter logs the stopped message.
            IsActive = false;
        }

        /// <summary>
        /// Callback given to browserPool.Synchronize. It takes a browser and tags it with the task
        /// so that ConnectionStateChanged can find the address and category, then starts the
        /// download with the configured connect and command timeouts. A stopped run, or a pool that
        /// returns no browser, drops the task.
        /// </summary>
        private void Download(object state)
        {
            if (!IsActive) {
                return;
            }
            var client = browserPool.Get();
            if (client == null)
            {
                return;
            }
            client.UserData = state;
            // A download that does not start (a host that IdnMapping can't convert) gives its
            // browser back at once, so that the run still ends.
            if (!client.Download(
                ((DownloadTask)state).url, 
                config.Network.TimeoutConnect,
                config.Network.TimeoutCommand))
            {
                browserPool.Put(client);
            }
        }

        /// <summary>
        /// Downloaded, Timeout and Error end a download and send the browser back to the pool;
        /// other states only advance Angle. Only a Downloaded page with non-empty text is queued
        /// for teaching.
        /// </summary>
        private void ConnectionStateChanged(object sender, object state)
        {
            var client = (Browser)sender;
            BrowserState[] completes = {BrowserState.Downloaded, BrowserState.Timeout, BrowserState.Error};
            if (!IsActive)
            {
                // A stopped or ended run's pages are dropped, but its browsers go back to the pool,
                // so that Taken counts only the next run's.
                if (completes.Contains((BrowserState)state))
                {
                    browserPool.Put(client);
                }
                return;
            }
            Angle += 1;
            var task = (DownloadTask)client.UserData;

            if (completes.Contains((BrowserState)state))
            {
                if ((BrowserState)state == BrowserState.Downloaded)
                {
                    Log.Info(
                        LocalizationCore.GetLocString("Batch learning") + ":" +
                        LocalizationCore.GetLocString("Processing") + ' ' + task.name + '/' + task.url);
                    task.content = client.lastText();
                    if (!string.IsNullOrEmpty(task.content))
                    {
                        downloads.Add(task);
                    }
                }
                // The browser is put back for every finishing state, so Taken falls and
                // TeachWhileTaken can end.
                browserPool.Put(client);
            }
        }

        /// <summary>
        /// Teaches the pages that arrive while more than taken browsers are out and the run is
        /// active. It only sleeps when there was nothing to teach.
        /// </summary>
        private void TeachWhileTaken(int taken)
        {
            while (IsActive && browserPool.Taken > taken)
            {
                if (!TeachCategory())
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Teaches every page now in the bag through the parent's CategoryTeach, pausing 100 ms
        /// after each one, and returns whether any page was taught; TeachWhileTaken uses that to
        /// decide whether to sleep.
        /// </summary>
        private bool TeachCategory()
        {
            DownloadTask task;
            var result = false;
            while (downloads.TryTake(out task))
            {
                result = true;
                ((PConfigCategoriesViewModel)_parentModel).CategoryTeach(task.name, task.content);
                Thread.Sleep(100);
            }
            return result;
        }
    }

    /// <summary>
    /// Carries one address and its category name to a browser and back; content is filled only when
    /// the page is downloaded.
    /// </summary>
    internal class DownloadTask
    {
        public Uri url;
        public string content;
        public string name;

        public DownloadTask(Uri url, string name)
        {
            this.url = url;
            this.name = name;
        }
    }
}
