#pragma warning disable 1587

using Caliburn.Micro;
using HarvesterBrowser;
using HarvesterCore;
using HarvesterCore.dataobjects;
using HarvesterCore.database;
using System;

namespace Harvester.core
{
    /// <summary>
    /// il modello utilizzato per una singola connessione
    /// </summary>
    public class ConnectionModel : Screen
    {
        /// <summary>
        /// Fallback URL returned while the browser has none, so Domain, Url, Depth and ParentDomain
        /// always have a URI to read.
        /// </summary>
        private static CoreUrlBase _urlBlank = DaoUrl.GetInstance("http://domain.com:80/path/file");
        private Browser _browser;

        /// <summary>
        /// la url processata
        /// </summary>
        private CoreUrlBase _url
        {
            get
            {
                // Read on every access rather than cached, so the model always reflects the URL
                // the browser is processing now.
                return _browser.UrlBase() ?? _urlBlank;
            }
        }

        /// <summary>
        /// il dominio dell'host
        /// </summary>
        /// <value>The domain.</value>
        public string Domain {
            get
            {
                return _url.GetUri().Host; 
            }
        }

        /// <summary>
        /// il progresso del download corrente
        /// </summary>
        /// <value>The progress.</value>
        #pragma warning disable 1591
        public double Progress
        {
            get { return _browser.Progress; }
        }

        /// <summary>
        /// lo stato di avanzamento della connessione
        /// </summary>
        /// <value>The state.</value>
        public string State
        {
            get { return CoreLocalization.LocalizationCore.GetLocString(_browser.BrowserState.ToString()); }
        }

        /// <summary>
        /// la sola parte del percorso della url
        /// </summary>
        /// <value>The URL.</value>
        public string Url
        {
            get { return _url.GetUri().PathAndQuery; }
        }

        /// <summary>
        /// la profondita' della ricerca
        /// </summary>
        /// <value>The depth.</value>
        public int Depth
        {
            get { return _url.Depth; }
        }

        /// <summary>
        /// il dominio della url di partenza
        /// </summary>
        /// <value>The parent domain.</value>
        public string ParentDomain
        {
            get
            {
                // Depth 0 or less is a start URL with no parent to read, so an empty string is
                // shown.
                if (Depth <= 0) return "";
                else return _url.FirstParent.GetUri().Host;
            }
        }

        #pragma warning restore 1591

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionModel"/> class.
        /// </summary>
        /// <param name="browser">il browser da associare</param>
        public ConnectionModel(Browser browser) {
            _browser = browser;
        }


        /// <summary>
        /// metodo per aggiornare le proprieta' del modello in relazione alla variazione sul browser
        /// </summary>
        /// <param name="state">Status.</param>
        internal void UpdateProperties(BrowserState state)
        {
            // Only Download changes the URL, so only then are the URL-derived properties re-read;
            // it then continues to refresh Progress as well.
            switch (state) {
                case BrowserState.Download:
                    NotifyOfPropertyChange(() => Domain);
                    NotifyOfPropertyChange(() => Url);
                    NotifyOfPropertyChange(() => Depth);
                    NotifyOfPropertyChange(() => ParentDomain);

                    // C# forbids falling through from a non-empty case; goto case joins the
                    // Progress branch.
                    goto case BrowserState.Loading;
                case BrowserState.Loading:
                case BrowserState.Loaded:
                case BrowserState.Complete:
                    NotifyOfPropertyChange(() => Progress);
                    break;
            }
            // State is notified for every state, including ones not listed in the switch.
            NotifyOfPropertyChange(() => State);
        }

        /// <summary>
        /// Gets the name of the log.
        /// </summary>
        /// <value>The name of the log.</value>
        #pragma warning disable 1591
        public string LogName
        {
            // Hash code of the browser instance names the log; hash codes are not guaranteed to be
            // unique across browsers.
            get { return _browser.GetHashCode().ToString(); }
        }
        #pragma warning restore 1591
    }
}
