using System;
using HarvesterBrowser;
using Newtonsoft.Json;

namespace HarvesterCore.dataobjects
{
    /// <summary>
    /// One address of the crawl: a start address (Depth 0, no FirstParent) or a page found by
    /// following links from it. A kept page also carries its results. One JSON line of the project
    /// database holds one of these.
    /// </summary>
    public class CoreUrlBase
    {
        private Uri _uri;
        private CoreUrlDomain _domain;

        /// <summary>
        /// Pages of a start address still queued or downloading, itself included. The crawl
        /// counts a start line as done when this drops to zero.
        /// </summary>
        internal Int32 Pending;

        /// <summary>
        /// Index of the start line, for a start address.
        /// </summary>
        internal Int32 Line;

        public String Url { get; set; }

        public Int32 Depth { get; set; }

        /// <summary>
        /// The start address this page was found from; null for a start address.
        /// </summary>
        public CoreUrlBase FirstParent { get; set; }

        [JsonProperty("Results")]
        private CoreUrlResults _results = new CoreUrlResults();

        public CoreUrlBase()
        {
        }

        public CoreUrlBase(Uri uri, Int32 depth, CoreUrlBase firstParent)
        {
            _uri = uri;
            Url = uri.AbsoluteUri;
            Depth = depth;
            FirstParent = firstParent;
        }

        public Uri GetUri()
        {
            return _uri ?? (_uri = new Uri(Url));
        }

        /// <summary>
        /// The domain of the host: the last two labels of a name ("www.shop.example.com" gives
        /// "example.com", zone "com"), or the whole host of an IP address or a one-label name, whose
        /// zone is empty.
        /// </summary>
        [JsonIgnore]
        public CoreUrlDomain Domain
        {
            get
            {
                if (_domain == null)
                {
                    Uri uri = GetUri();
                    String[] labels = uri.Host.Split('.');
                    Boolean ip = uri.HostNameType != UriHostNameType.Dns || labels.Length < 2;
                    _domain = new CoreUrlDomain(ip ? uri.Host : labels[labels.Length - 2] + "." + labels[labels.Length - 1],
                        new CoreUrlDomain(ip ? "" : labels[labels.Length - 1], null));
                }
                return _domain;
            }
        }

        public CoreUrlResults Results()
        {
            return _results;
        }
    }

    /// <summary>
    /// A domain name and the zone (top-level domain) it belongs to; a zone has no zone.
    /// </summary>
    public class CoreUrlDomain
    {
        public String Value { get; private set; }

        public CoreUrlDomain Zone { get; private set; }

        public CoreUrlDomain(String value, CoreUrlDomain zone)
        {
            Value = value;
            Zone = zone;
        }
    }

    /// <summary>
    /// Gives the crawl address a browser is working on, which travels in Browser.UserData.
    /// </summary>
    public static class BrowserUrlExtension
    {
        /// <summary>
        /// Null while the browser holds no crawl address.
        /// </summary>
        public static CoreUrlBase UrlBase(this Browser browser)
        {
            return browser.UserData as CoreUrlBase;
        }
    }
}
