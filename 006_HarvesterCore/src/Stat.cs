using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using BayesClassifier;

namespace HarvesterCore
{
    /// <summary>
    /// A named cumulative counter. Writers and readers lock the item itself.
    /// </summary>
    public class StatItem : IItemValue, INotifyPropertyChanged
    {
        private Double _value;

        public event PropertyChangedEventHandler PropertyChanged;

        public String Name { get; set; }

        public Double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            }
        }
    }

    /// <summary>
    /// The counters of one kind, shown by StatView. A kind is a type; the crawl uses
    /// typeof(CoreStat) for the general counters ("PagesCount", "LinksCount", ...) and
    /// typeof(CoreMaskConfiguration), typeof(CoreRegionConfiguration) and
    /// typeof(ResolverCategory) for counters named after a mask, region or category. The crawl
    /// counts with Add from any thread; while Frozen nothing is counted. A counter is made on
    /// its first use and then kept, so a reference to it stays valid after ResetStats.
    /// </summary>
    public class StatList : ObservableCollection<StatItem>
    {
        private static readonly Dictionary<Type, StatList> _lists = new Dictionary<Type, StatList>();

        /// <summary>
        /// The context of the first thread that shows a list (the UI thread); new counters are
        /// posted to it, so bound lists change on their own thread.
        /// </summary>
        private static SynchronizationContext _context;

        private readonly Dictionary<String, StatItem> _items = new Dictionary<String, StatItem>();

        public static Boolean Frozen { get; set; }

        public StatList()
        {
            _context = _context ?? SynchronizationContext.Current;
        }

        public static StatList Get(Type kind)
        {
            _context = _context ?? SynchronizationContext.Current;
            return For(kind);
        }

        /// <summary>
        /// Adds n to the counter name of kind, unless Frozen.
        /// </summary>
        public static void Add(Type kind, String name, Int32 n)
        {
            if (Frozen)
            {
                return;
            }
            StatItem item = For(kind).Item(name);
            lock (item)
            {
                item.Value += n;
            }
        }

        /// <summary>
        /// Counting starts again from zero.
        /// </summary>
        public static void ResetStats()
        {
            lock (_lists)
            {
                foreach (StatList list in _lists.Values)
                {
                    lock (list._items)
                    {
                        foreach (StatItem item in list._items.Values)
                        {
                            lock (item)
                            {
                                item.Value = 0;
                            }
                        }
                    }
                }
            }
            Frozen = false;
        }

        /// <summary>
        /// Counting goes on from the counts kept.
        /// </summary>
        public static void ContinueStats()
        {
            Frozen = false;
        }

        internal static StatList For(Type kind)
        {
            lock (_lists)
            {
                StatList list;
                if (!_lists.TryGetValue(kind, out list))
                {
                    list = new StatList();
                    _lists.Add(kind, list);
                }
                return list;
            }
        }

        internal StatItem Item(String name)
        {
            lock (_items)
            {
                StatItem item;
                if (!_items.TryGetValue(name, out item))
                {
                    item = new StatItem { Name = name };
                    _items.Add(name, item);
                    if (_context == null)
                    {
                        Add(item);
                    }
                    else
                    {
                        _context.Post(o => Add(item), null);
                    }
                }
                return item;
            }
        }
    }

    /// <summary>
    /// A core's general counters; they are StatList's typeof(CoreStat) kind.
    /// </summary>
    public class CoreStat
    {
        /// <summary>
        /// The counter of that name, e.g. "PagesCount" or "LinksCount", made on first use.
        /// </summary>
        public IItemValue GetStatValue(String name)
        {
            return StatList.For(typeof(CoreStat)).Item(name);
        }
    }
}
