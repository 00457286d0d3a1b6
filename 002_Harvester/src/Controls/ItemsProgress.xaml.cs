/*
 * Displays a list of value items, one page at a time, in the ListItems element, and can rescale
 * the bar range to fit the page. Items can be supplied through the Items property, its dependency
 * callback or SetWeightedWords. Each of these reaches ItemsChanged, which subscribes to the
 * default collection view of Items and then calls ShowPagedItems. ShowPagedItems copies the
 * current page, in the view's order, into a new ItemsInt list and raises PropertyChanged so
 * bindings refresh. Selection is kept in step between ListItems, SelectedItems, SelectedItem and
 * the Click event, and dragging a bar while EditEnabled writes the new value back into its item.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using BayesClassifier;
using HarvesterCore;
using System.Collections.Specialized;
using System.Linq;

namespace Harvester.Controls
{
    /// <summary>
    ///     ItemsProgress (STATIC or SELECTABLE).
    ///     Show a set of (name, value) pairs. Items are sorted by value or name.
    ///     Range is normalized, minimum and max values are wisely adjusted
    ///     allowing all values to be seen properly.
    ///     Also allows paging.
    ///         - Items: The set of pairs (IItemValue class)
    ///             - Name
    ///             - Value
    ///             - Translation ("translated" name)
    ///         - StartIndex: the index of the first item to be shown
    ///         - PageSize: the number of items to display
    ///         - ControlsExpanded: indicates if control section is expanded or collapsed
    ///
    ///         - NotifyCollection can also be used to update data in realtime
    /// </summary>
    public partial class ItemsProgress : INotifyPropertyChanged
    {
        public static readonly DependencyProperty SmallItemsProperty =
            DependencyProperty.Register("SmallItems", typeof (bool),
                typeof (ItemsProgress), new UIPropertyMetadata(false, SmallItemsChanged));

        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
            DependencyProperty.Register("VerticalScrollBarVisibility", typeof (ScrollBarVisibility), 
                typeof (ItemsProgress), new UIPropertyMetadata(ScrollBarVisibility.Auto));

        public static readonly DependencyProperty ControlsExpandedProperty =
            DependencyProperty.Register("ControlsExpanded", typeof (bool),
                typeof (ItemsProgress), new UIPropertyMetadata((PropertyChangedCallback)null));

        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof (ItemValuesList),
                typeof (ItemsProgress), new UIPropertyMetadata(null,
                                                      StaticItemsChanged));

        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register("SelectedItems", typeof(ObservableCollection<IItemValue>),
                typeof(ItemsProgress), new UIPropertyMetadata((PropertyChangedCallback)null));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(IItemValue),
                typeof(ItemsProgress), new UIPropertyMetadata(SelectedItemChanged));

        public static readonly DependencyProperty StartIndexProperty =
            DependencyProperty.Register("StartIndex", typeof (int),
                typeof (ItemsProgress), new UIPropertyMetadata(0));

        public static readonly DependencyProperty PageSizeProperty =
            DependencyProperty.Register("PageSize", typeof(int),
                typeof(ItemsProgress), new UIPropertyMetadata(0));

        public static readonly DependencyProperty MinProperty =
            DependencyProperty.Register("Min", typeof (double),
                typeof (ItemsProgress), new UIPropertyMetadata(0.0));

        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register("Max", typeof (double),
                typeof (ItemsProgress), new UIPropertyMetadata(100.0));

        /// <summary>
        /// Backing store for the Click event, invoked with null EventArgs each time the
        /// SelectedItem setter runs.
        /// </summary>
        private EventHandler<EventArgs> _selectedDelegates;
        /// <summary>
        /// Default view of Items, with CollectionChanged subscribed; while it is null,
        /// ShowPagedItems does nothing.
        /// </summary>
        private CollectionView _itemsView;
        /// <summary>
        /// The ItemListSorter resource looked up in the constructor, whose sort keys SetSortField
        /// replaces.
        /// </summary>
        private CollectionViewSource _itemSorter;

        private bool _autoMinMax;

        public ItemValuesList Items
        {
            get { return (ItemValuesList)GetValue(ItemsProperty); }
            set
            {
                // SetValue already runs StaticItemsChanged when the value differs, so ItemsChanged
                // can run twice here; it detaches before it attaches, so only one subscription
                // remains.
                SetValue(ItemsProperty, value);
                ItemsChanged();
            }
        }

        public bool SmallItems
        {
            get { return (bool) GetValue(SmallItemsProperty); }
            set
            {
                SetValue(SmallItemsProperty, value);
                SmallItemsChanged();
            }
        }

        /// <summary>
        /// The current page. ShowPagedItems replaces it with a new list on every refresh instead of
        /// editing it in place, so bindings learn of the change only through the ItemsInt
        /// notification.
        /// </summary>
        public ItemValuesList ItemsInt { get; set; }

        public IItemValue SelectedItem
        {
            get { return (IItemValue) GetValue(SelectedItemProperty); }
            set
            {
                SetValue(SelectedItemProperty, value);

                // Click fires on every assignment, including null or an unchanged value, while the
                // dependency callback that pushes the value into ListItems runs only when the
                // value differs.
                if (_selectedDelegates != null)
                {
                    //Raise the delegatge event, each of the invocations
                    _selectedDelegates(this, null);
                }
            }
        }

        public ObservableCollection<IItemValue> SelectedItems
        {
            get { return (ObservableCollection<IItemValue>)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        public bool ControlsExpanded
        {
            get { return (bool) GetValue(ControlsExpandedProperty); }
            set { SetValue(ControlsExpandedProperty, value); }
        }

        public int StartIndex
        {
            get { return (int) GetValue(StartIndexProperty); }
            set
            {
                // Skips the refresh when the index is unchanged; SetWeightedWords writes
                // StartIndexProperty directly and so bypasses this setter.
                if (value == StartIndex)
                    return;

                SetValue(StartIndexProperty, value);

                ShowPagedItems();
            }
        }

        public int PageSize
        {
            get { return (int) GetValue(PageSizeProperty); }
            // Unlike StartIndex, this refreshes the page even when the value is unchanged.
            set { SetValue(PageSizeProperty, value); ShowPagedItems(); }
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return (ScrollBarVisibility) GetValue(VerticalScrollBarVisibilityProperty); }
            set { SetValue(VerticalScrollBarVisibilityProperty, value); }
        }

        public bool EditEnabled { get; set; }

        public bool AutoMinMax
        {
            get { return _autoMinMax; }
            set
            {
                _autoMinMax = value;

                ShowPagedItems();
            }
        }

        /// <summary>
        /// Min and Max are read-only from outside and are written only by ShowPagedItems when
        /// AutoMinMax is on; otherwise they keep their defaults of 0 and 100.
        /// </summary>
        public double Min
        {
            get { return (double) GetValue(MinProperty); }
        }

        public double Max
        {
            get { return (double) GetValue(MaxProperty); }
        }

        public void SetWeightedWords(ItemValuesList words, int position = 0)
        {
            if (!words.Equals(Items))
            {
                // Setting Items here runs ItemsChanged through the callback while StartIndex still
                // holds the old position; the explicit ItemsChanged call below pages again with
                // the new position. A null words throws before anything is set.
                SetValue(ItemsProperty, words);
                SetValue(StartIndexProperty, position);

                ItemsChanged();
            }
            else
            {
                if (!position.Equals(StartIndex))
                {
                    SetValue(StartIndexProperty, position);
                    ShowPagedItems();
                }
            }
        }

        public ItemsProgress()
        {
            InitializeComponent();

            SelectedItems = new ObservableCollection<IItemValue>();

            // FindResource throws when the key is absent, and the result is null if the resource
            // is not a CollectionViewSource.
            _itemSorter = FindResource("ItemListSorter") as CollectionViewSource;
        }

        /// <summary>
        /// Register OnClick delegates
        /// </summary>
        public event EventHandler<EventArgs> Click
        {
            add { _selectedDelegates += value; }
            remove { _selectedDelegates -= value; }
        }

        private void ItemsProgress_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ShowPagedItems();
        }

        private void ShowPagedItems()
        {
            if (_itemsView == null)
                return;

            // These infinite seeds are only replaced by items on the page, so an empty page with
            // AutoMinMax writes them unchanged to Min and Max.
            double min = double.PositiveInfinity, max = double.NegativeInfinity;

            ItemsInt = new ItemValuesList();
            var count = 0;
            // count is 1-based and is incremented before the checks, so the first StartIndex items
            // are skipped. PageSize 0 means the page has no size limit.
            foreach (var item in _itemsView.Cast<IItemValue>())
            {
                count++;
                if (count <= StartIndex)
                    continue;

                // With StartIndex 2, PageSize 3 and six items, counts 1 and 2 are skipped, counts
                // 3 to 5 are added, and count 6 gives 6 - 2 = 4 > 3 and stops the loop.
                if ((PageSize != 0) && ((count - StartIndex) > PageSize))
                    break;

                // The range is widened by doubling the largest value and halving the smallest;
                // page values 10 and 40 give Max 80 and Min 5.
                if (AutoMinMax)
                {
                    if (item.Value*2 > max)
                        max = item.Value*2;

                    if (item.Value/2 < min)
                        min = item.Value/2;
                }

                ItemsInt.Add(item);
            }

            if (AutoMinMax)
            {
                SetValue(MinProperty, min);
                SetValue(MaxProperty, max);

                // SetValue updates the dependency properties, and these calls also tell
                // PropertyChanged listeners.
                NotifyPropertyChanged("Min");
                NotifyPropertyChanged("Max");
            }
            
            NotifyPropertyChanged("ItemsInt");
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Removals are applied before additions, so SelectedItems follows the list's
            // selection; removing an item that is not present is ignored by the collection.
            foreach (var removed in e.RemovedItems)
                SelectedItems.Remove((IItemValue)removed);

            foreach (var added in e.AddedItems)
                SelectedItems.Add((IItemValue)added);

            // The first entry is the earliest selection still held. When nothing is selected,
            // SelectedItem is null.
            SelectedItem = SelectedItems.Count != 0 ? SelectedItems[0] : null;
        }

        private void ItemGotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing an item's element selects its data item, which raises SelectionChanged and
            // so updates SelectedItems and SelectedItem.
            ListItems.SelectedItem = ((FrameworkElement)sender).DataContext;
        }

        private void ItemsChanged()
        {
            // The view of the previous Items is let go; a null Items has no view.
            if (_itemsView != null)
                ((INotifyCollectionChanged)_itemsView).CollectionChanged -= ItemsProgress_CollectionChanged;

            _itemsView = (CollectionView)CollectionViewSource.GetDefaultView(Items);

            if (_itemsView != null)
                ((INotifyCollectionChanged)_itemsView).CollectionChanged += ItemsProgress_CollectionChanged;

            ShowPagedItems();
        }

        internal void SetSortField(string field, bool direction)
        {
            // Clearing first leaves a single sort key; direction true means descending. This
            // throws if the resource lookup in the constructor gave null.
            _itemSorter.SortDescriptions.Clear();
            _itemSorter.SortDescriptions.Add(new SortDescription(field,
                                                  direction ? ListSortDirection.Descending : ListSortDirection.Ascending));
        }

        private void SmallItemsChanged()
        {
            // The compact WordsTemplate is used for small items and ProgressTemplate otherwise,
            // and the choice takes effect on the next render of ListItems.
            if (SmallItems)
                ListItems.ItemTemplate = FindResource("WordsTemplate") as DataTemplate;
            else
                ListItems.ItemTemplate = FindResource("ProgressTemplate") as DataTemplate;
        }

        private static void SmallItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ItemsProgress) d).SmallItemsChanged();
        }

        private static void StaticItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ItemsProgress)d).ItemsChanged();
        }

        private static void SelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ip = (ItemsProgress) d;

            // Setting ListItems.SelectedItem raises SelectionChanged, which assigns SelectedItem
            // again; since this callback runs only on change, the round trip ends once the value
            // matches.
            ip.ListItems.SelectedItem = ip.SelectedItem;
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String property)
        {
            // Does nothing when there are no subscribers.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion

        #region Drag Bar

        private void ProgressBar_MouseMove(object sender, MouseEventArgs e)
        {
            // Dragging works only while EditEnabled is true and the left button is held; otherwise
            // mouse movement has no effect.
            if (!EditEnabled)
                return;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var progressBar = (ProgressBar) sender;
                // A red bottom border marks the bar being dragged; nothing in this handler resets
                // it afterwards.
                progressBar.BorderBrush = new SolidColorBrush(Brushes.Red.Color);
                progressBar.BorderThickness = new Thickness(0, 0, 0, 2);
                // The X position is scaled by the range width and offset by Minimum. With width
                // 200, X 50 and range 10 to 110, the value is 35. Assigning Value directly replaces
                // the template's OneWay binding, so the item's own Value is set too.
                progressBar.Value = progressBar.Minimum + (e.GetPosition(progressBar).X/progressBar.ActualWidth)*(progressBar.Maximum - progressBar.Minimum);
                ((IItemValue)progressBar.DataContext).Value = progressBar.Value;
            }
        }

        #endregion
    }
}
