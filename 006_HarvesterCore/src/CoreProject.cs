using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace HarvesterCore
{
    /// <summary>
    /// Which links a crawl follows. The descriptions are resource keys.
    /// </summary>
    public enum LinkFilterType
    {
        [Description("LinkFilterAll")]
        All,
        /// <summary>
        /// Only links whose host has the same domain as their start page.
        /// </summary>
        [Description("LinkFilterSameDomain")]
        SameDomain
    }

    /// <summary>
    /// A project's settings: the start list, how links are followed, and which filters a page
    /// goes through. Round-trips through Newtonsoft.Json. The static Database is in
    /// CoreProject.Database.cs.
    /// </summary>
    public partial class CoreProject
    {
        /// <summary>
        /// The start list: one address per line.
        /// </summary>
        public String UrlTxtBase { get; set; } = "";

        /// <summary>
        /// The most pages a crawl takes from links, over all start pages.
        /// </summary>
        public Int32 LinkMaxCount { get; set; } = 1000;

        /// <summary>
        /// How many links deep a crawl goes from a start page; zero follows no links.
        /// </summary>
        public Int32 LinkMaxDepth { get; set; }

        public LinkFilterType LinkFilter { get; set; } = LinkFilterType.SameDomain;

        /// <summary>
        /// How far through the start list the crawl has come, 0..100. Start begins at 0, Continue
        /// at the line this gives.
        /// </summary>
        public Double Progress { get; set; }

        public CoreProjectGeneral General { get; set; } = new CoreProjectGeneral();
    }

    /// <summary>
    /// Which categories, masks and regions a project uses.
    /// </summary>
    public class CoreProjectGeneral
    {
        public Boolean CategoriesEnabled { get; set; }

        public Boolean RegionsEnabled { get; set; }

        /// <summary>
        /// A page is kept only when an allowed mask matches on it.
        /// </summary>
        public Boolean MasksRequired { get; set; }

        /// <summary>
        /// Names of categories a page must have one of (none: any).
        /// </summary>
        public SortedSet<String> CategoriesAllow { get; set; } = new SortedSet<String>();

        /// <summary>
        /// Names of categories a page must not have.
        /// </summary>
        public SortedSet<String> CategoriesDeny { get; set; } = new SortedSet<String>();

        /// <summary>
        /// The allowed masks, in the order they are applied.
        /// </summary>
        public CoreProjectStatCollection MasksAllow { get; set; } = new CoreProjectStatCollection();

        public CoreProjectStatCollection RegionsAllow { get; set; } = new CoreProjectStatCollection();
    }

    /// <summary>
    /// Ordered allowed filters by name, each with the number of pages it was found on.
    /// </summary>
    public class CoreProjectStatCollection : ObservableCollection<CoreProjectCollStat>
    {
        public CoreProjectStatCollection()
        {
        }

        public CoreProjectStatCollection(IEnumerable<CoreProjectCollStat> items) : base(items)
        {
        }

        /// <summary>
        /// Appends an entry for name unless there is one.
        /// </summary>
        public void Add(String name)
        {
            if (!this.Any(o => o.Name.Equals(name)))
            {
                Add(new CoreProjectCollStat(name));
            }
        }

        public void Remove(String name)
        {
            Remove(this.FirstOrDefault(o => o.Name.Equals(name)));
        }
    }

    public class CoreProjectCollStat
    {
        public CoreProjectCollStat(String name)
        {
            Name = name;
        }

        public String Name { get; }

        /// <summary>
        /// Pages this filter was found on; the crawl adds to it.
        /// </summary>
        public Int32 Count { get; set; }
    }
}
