using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using HarvesterCore.activation;
using HarvesterCore.Classifier;
using Newtonsoft.Json;

namespace HarvesterCore
{
    /// <summary>
    /// The program's settings: filters, network, system and the licence check. The settings
    /// window's models write into it and CoreInstance.Config holds it. Every part exists from the
    /// start, and the whole round-trips through Newtonsoft.Json (Activation is not written).
    /// </summary>
    public class CoreConfiguration
    {
        public CoreFiltersConfiguration Filters { get; set; } = new CoreFiltersConfiguration();

        public CoreNetworkConfiguration Network { get; set; } = new CoreNetworkConfiguration();

        /// <summary>
        /// Named System, so inside this class the namespace is written global::System.
        /// </summary>
        public CoreSystemConfiguration System { get; set; } = new CoreSystemConfiguration();

        /// <summary>
        /// The licence check; its state is the program's, not this configuration's.
        /// </summary>
        [JsonIgnore]
        public CoreAuthorize Activation { get; } = new CoreAuthorize();
    }

    /// <summary>
    /// What a page is searched for: masks, regions and categories, and the words no category
    /// counts.
    /// </summary>
    public class CoreFiltersConfiguration
    {
        public ObservableCollection<CoreMaskConfiguration> ClassifierMasks { get; set; } =
            new ObservableCollection<CoreMaskConfiguration>();

        public CoreRegionsConfiguration ClassifierRegions { get; set; } = new CoreRegionsConfiguration();

        public Categories ClassifierCategories { get; set; } = new Categories();

        /// <summary>
        /// Words left out of every category, whether taught or analysed.
        /// </summary>
        public SortedSet<String> ClassifierExcludedWords { get; set; } = new SortedSet<String>();
    }

    /// <summary>
    /// Proxy and timeouts. The proxy is handed to PoolBrowsersProxy by the program; the timeouts
    /// are in seconds, as Browser.Download takes them.
    /// </summary>
    public class CoreNetworkConfiguration
    {
        /// <summary>
        /// The system's proxy settings are used and the ones below are ignored.
        /// </summary>
        public Boolean ProxySystem { get; set; } = true;

        public Boolean ProxyUse { get; set; }

        /// <summary>
        /// Scheme the proxy serves, e.g. "http" (which also serves https).
        /// </summary>
        public String ProxyType { get; set; } = "http";

        public String ProxyAddress { get; set; } = "";

        public Int32 ProxyPort { get; set; } = 8080;

        public Int32 TimeoutConnect { get; set; } = 30;

        public Int32 TimeoutCommand { get; set; } = 60;
    }

    public class CoreSystemConfiguration
    {
        /// <summary>
        /// How many pages are downloaded at once.
        /// </summary>
        public Int32 ThreadsCount { get; set; } = 4;
    }

    /// <summary>
    /// A mask: a regular expression searched in each page's text, or in its HTML when ModeHTML
    /// is set. A non-empty Substitute is a replacement pattern ("$1@$2") that gives each match's
    /// value. ResolverMask applies it.
    /// </summary>
    public class CoreMaskConfiguration
    {
        public String Name { get; set; }

        public Boolean ModeHTML { get; set; }

        public String Mask { get; set; } = "";

        public String Substitute { get; set; } = "";
    }

    /// <summary>
    /// A region: a page belongs to it when its Mask (a regular expression) matches inside the
    /// parts of the text that the regions' Base selects.
    /// </summary>
    public class CoreRegionConfiguration
    {
        public String Name { get; set; }

        public String Mask { get; set; } = "";
    }

    /// <summary>
    /// The regions and their Base: an expression whose matches are the parts of a text where
    /// regions are looked for (empty: the whole text). Written to JSON as an object, so Base is
    /// kept beside the list.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CoreRegionsConfiguration : ObservableCollection<CoreRegionConfiguration>
    {
        [JsonProperty]
        public String Base { get; set; } = "";

        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private List<CoreRegionConfiguration> Regions
        {
            get { return new List<CoreRegionConfiguration>(this); }
            set
            {
                Clear();
                foreach (CoreRegionConfiguration region in value)
                {
                    Add(region);
                }
            }
        }
    }
}
