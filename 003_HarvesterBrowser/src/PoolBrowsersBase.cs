/*
 * Pool base for HttpWebRequest browsers, started and stopped by a flag.
 */
using System;
using System.Collections.Concurrent;
using System.Net;

namespace HarvesterBrowser
{
    public class PoolBrowsersBase<T> : PoolBrowsers<T> where T : BrowserBase
    {
        private Boolean _IsStarted;

        public PoolBrowsersBase()
        {
            // These ServicePointManager settings apply process-wide: no Nagle delay, no
            // 100-Continue wait, up to 1000 connections per host, and idle connections dropped
            // after 10 s.
            ServicePointManager.UseNagleAlgorithm = false;
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.DefaultConnectionLimit = 1000;
            ServicePointManager.MaxServicePointIdleTime = 10000; //10 секунд кип-алайв
        }

        public override Boolean IsStarted
        {
            get
            {
                return _IsStarted;
            }
        }

        public override void Start()
        {
            _IsStarted = true;

            if (ExecutionStateChanged != null)
                ExecutionStateChanged(this,null);
        }

        public override void StopDownloads()
        {
            _IsStarted = false;
        }
    }
}
