using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using BayesClassifier;
using HarvesterCore.Classifier;
using Newtonsoft.Json;

namespace HarvesterCore
{
    /// <summary>
    /// Runs one mask over one page. Building it compiles the mask's expression, and a bad
    /// expression throws ArgumentException. Safe to make one per page on any thread.
    /// </summary>
    public class ResolverMask
    {
        /// <summary>
        /// One match: its value (with the mask's Substitute applied) and its named and numbered
        /// groups.
        /// </summary>
        public class MatchResult
        {
            public String Value { get; set; }

            public List<KeyValuePair<String, String>> Groups { get; set; }
        }

        private readonly CoreMaskConfiguration _mask;
        private readonly String _html;
        private readonly Regex _regex;

        /// <param name="mask">the mask; its Mask is read now</param>
        /// <param name="html">the page's HTML, searched instead of the text by a ModeHTML mask.
        /// Empty, as in the settings preview: a ModeHTML mask searches the text given to process,
        /// taken as HTML.</param>
        public ResolverMask(CoreMaskConfiguration mask, String html)
        {
            _mask = mask;
            _html = html;
            _regex = new Regex(mask.Mask);
        }

        /// <summary>
        /// The non-empty matches in text (or in the HTML, see the constructor), in order. A
        /// non-empty Substitute is a replacement pattern ("$1@$2") giving each value; in ModeHTML
        /// the value's entities are decoded.
        /// </summary>
        public ObservableCollection<MatchResult> process(String text)
        {
            String source = _mask.ModeHTML && !String.IsNullOrEmpty(_html) ? _html : text ?? "";
            ObservableCollection<MatchResult> results = new ObservableCollection<MatchResult>();
            foreach (Match match in _regex.Matches(source).Cast<Match>().Where(m => m.Length > 0))
            {
                String value = String.IsNullOrEmpty(_mask.Substitute) ? match.Value : match.Result(_mask.Substitute);
                results.Add(new MatchResult
                {
                    Value = _mask.ModeHTML ? WebUtility.HtmlDecode(value) : value,
                    Groups = _regex.GetGroupNames().Skip(1)
                        .Select(n => new KeyValuePair<String, String>(n, match.Groups[n].Value)).ToList()
                });
            }
            return results;
        }
    }

    /// <summary>
    /// A region as the settings page shows it: its stored configuration, and as Value the number
    /// of its matches in the last text processed.
    /// </summary>
    public class RegionResult : IItemValue, FilterModel<CoreRegionConfiguration>
    {
        public RegionResult()
        {
            storage = new CoreRegionConfiguration();
        }

        [JsonIgnore]
        public CoreRegionConfiguration storage { get; set; }

        public String Name
        {
            get { return storage.Name; }
            set { storage.Name = value; }
        }

        public String Mask
        {
            get { return storage.Mask; }
            set { storage.Mask = value; }
        }

        [JsonIgnore]
        public Double Value { get; set; }
    }

    /// <summary>
    /// Finds the regions in a text. The settings page binds it to the configured regions with
    /// setBase and reads Items after Process; the crawl calls the static Find.
    /// </summary>
    public class ResolverRegion
    {
        private FilterCollection<RegionResult, CoreRegionConfiguration> _regionItems =
            new FilterCollection<RegionResult, CoreRegionConfiguration>();

        private CoreRegionsConfiguration _regions;

        /// <summary>
        /// A model per configured region; a list set here is bound to the regions of setBase.
        /// </summary>
        public FilterCollection<RegionResult, CoreRegionConfiguration> RegionItems
        {
            get { return _regionItems; }
            set
            {
                _regionItems = value;
                if (_regions != null)
                {
                    _regionItems.copyToSource(_regions);
                }
            }
        }

        /// <summary>
        /// The regions the last Process found, most matches first.
        /// </summary>
        public List<RegionResult> Items { get; private set; } = new List<RegionResult>();

        public void setBase(CoreRegionsConfiguration regions)
        {
            _regions = regions;
            _regionItems.copyToSource(regions);
        }

        public void Process(String text)
        {
            foreach (RegionResult region in _regionItems)
            {
                region.Value = Count(_regions == null ? null : _regions.Base, region.Mask, text);
            }
            Items = _regionItems.Where(r => r.Value > 0).OrderByDescending(r => r.Value).ToList();
        }

        /// <summary>
        /// Names of the regions found in text, most matches first. Reads only its arguments, so
        /// the crawl may call it on any thread.
        /// </summary>
        public static List<String> Find(CoreRegionsConfiguration regions, String text)
        {
            return regions.Select(r => new KeyValuePair<String, Int32>(r.Name, Count(regions.Base, r.Mask, text)))
                .Where(r => r.Value > 0).OrderByDescending(r => r.Value).Select(r => r.Key).ToList();
        }

        /// <summary>
        /// Non-empty matches of mask inside the matches of baseMask in text (empty baseMask: the
        /// whole text). An empty or bad expression matches nothing, as a mask being typed does.
        /// </summary>
        private static Int32 Count(String baseMask, String mask, String text)
        {
            try
            {
                IEnumerable<String> parts = String.IsNullOrEmpty(baseMask) ? new[] { text ?? "" }
                    : Regex.Matches(text ?? "", baseMask).Cast<Match>().Select(m => m.Value);
                return String.IsNullOrEmpty(mask) ? 0
                    : parts.Sum(p => Regex.Matches(p, mask).Cast<Match>().Count(m => m.Length > 0));
            }
            catch (ArgumentException)
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// A category of ResolverBayes.Items, built on a stored category.
    /// </summary>
    public class ResolverCategory : Category
    {
        public ResolverCategory(CategoryStorage storage) : base(storage)
        {
        }
    }

    /// <summary>
    /// Teaches and classifies with the configured categories. Items holds a ResolverCategory per
    /// category of Filters.ClassifierCategories and follows that list. Analyze writes the
    /// categories' scores, so callers on several threads lock the resolver around it.
    /// </summary>
    public class ResolverBayes
    {
        private readonly CoreFiltersConfiguration _filters;

        public ItemValuesList Items { get; } = new ItemValuesList();

        public ResolverBayes(CoreFiltersConfiguration filters)
        {
            _filters = filters;
            _filters.ClassifierCategories.CollectionChanged += (sender, e) => Follow();
            Follow();
        }

        /// <summary>
        /// Teaches the text to the category of that name, added if missing. The common excluded
        /// words are left out.
        /// </summary>
        public void TeachCategory(String name, TextReader reader)
        {
            _filters.ClassifierCategories.TryAdd(name, new CategoryStorage());
            ResolverCategory category = Items.Cast<ResolverCategory>().First(c => name.Equals(c.Name));
            category.TeachCategory(reader, _filters.ClassifierExcludedWords);
        }

        /// <summary>
        /// Scores every category for the text (Value, percent) and returns the names of those the
        /// text gets, best first: each has at least MinPercent, there are at most MaxCategories,
        /// and none is added once the scores taken add up to MaxPercent. The common excluded words
        /// are left out of the scores.
        /// </summary>
        public List<String> Analyze(TextReader reader)
        {
            Categories settings = _filters.ClassifierCategories;
            List<Category> categories = Items.Cast<Category>().ToList();
            Category.Classify(categories, reader, _filters.ClassifierExcludedWords);
            List<String> names = new List<String>();
            Double sum = 0;
            foreach (Category category in categories.OrderByDescending(c => c.Value))
            {
                if (names.Count >= settings.MaxCategories || sum >= settings.MaxPercent || category.Value < settings.MinPercent)
                {
                    break;
                }
                names.Add(category.Name);
                sum += category.Value;
            }
            return names;
        }

        /// <summary>
        /// Follows the list: the categories of storages gone leave Items and new ones are added at
        /// the end, in the list's order. The others stay, so a view keeps them selected.
        /// </summary>
        private void Follow()
        {
            List<ResolverCategory> items = _filters.ClassifierCategories.Select(s =>
                Items.Cast<ResolverCategory>().FirstOrDefault(c => c.storage == s) ?? new ResolverCategory(s)).ToList();
            Items.RemoveRange(Items.Except(items).ToList());
            Items.AddRange(items.Except(Items).ToList());
        }
    }
}
