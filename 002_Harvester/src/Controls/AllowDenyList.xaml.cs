/*
 * Provides WPF controls for sorting items into allow and deny lists. AllowDenyList shows a
 * filtered slice of a BaseSelectCollection. Its Allow and Deny flags pick which items the view
 * keeps, and its side buttons move an item between neutral, allowed and denied, then refilter.
 * AllowDenyListOrder adds an ascending sort on Index to View's items and uses a different item
 * template. BooleanToWidthConverter turns a flag into an automatic or zero width. ItemsController
 * is a toolbar over an ItemsProgress list: it raises Add and Delete events for its owner and
 * enables deletion only while something is selected.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Harvester.Windows;

namespace Harvester.Controls
{
    using System.Globalization;

    /// <summary>
    /// Interaction logic for AllowDenyList.xaml
    /// </summary>
    public partial class AllowDenyList : UserControl
    {
        /// <summary>
        /// Collection whose items the filter and the buttons both read and change; its change
        /// notification is raised after every allow/deny toggle.
        /// </summary>
        public readonly static DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(BaseSelectCollection), typeof(AllowDenyList), new UIPropertyMetadata(null));
        /// <summary>
        /// Allow and Deny pick the slice of items this list shows; changing either runs
        /// AllowDenyChanged, which calls refresh.
        /// </summary>
        public readonly static DependencyProperty AllowProperty = DependencyProperty.Register("Allow", typeof(bool), typeof(AllowDenyList), new UIPropertyMetadata(false, AllowDenyChanged));
        public readonly static DependencyProperty DenyProperty = DependencyProperty.Register("Deny", typeof(bool), typeof(AllowDenyList), new UIPropertyMetadata(false, AllowDenyChanged));
        /// <summary>
        /// Left and Right default to true and are recomputed by refresh from Allow and Deny,
        /// marking which of the two side buttons this list offers.
        /// </summary>
        public readonly static DependencyProperty LeftProperty = DependencyProperty.Register("Left", typeof(bool), typeof(AllowDenyList), new UIPropertyMetadata(true));
        public readonly static DependencyProperty RightProperty = DependencyProperty.Register("Right", typeof(bool), typeof(AllowDenyList), new UIPropertyMetadata(true));
        /// <summary>
        /// The name registered here is ItemSelected, the CLR property, which bindings use.
        /// </summary>
        public readonly static DependencyProperty ItemSelectedProperty = DependencyProperty.Register("ItemSelected", typeof(BaseSelectionModel), typeof(AllowDenyList), new UIPropertyMetadata(null));
        public readonly static DependencyProperty IndexSelectedProperty = DependencyProperty.Register("IndexSelected", typeof(int), typeof(AllowDenyList), new UIPropertyMetadata(0));

        public bool Allow
        {
            get { return (bool)GetValue(AllowProperty); }
            set { SetValue(AllowProperty, value); }
        }

        public bool Deny
        {
            get { return (bool)GetValue(DenyProperty); }
            set { SetValue(DenyProperty, value); }
        }

        public bool Left
        {
            get { return (bool)GetValue(LeftProperty); }
            set { SetValue(LeftProperty, value); }
        }

        public bool Right
        {
            get { return (bool)GetValue(RightProperty); }
            set { SetValue(RightProperty, value); }
        }

        public BaseSelectCollection ItemsSource
        {
            get { return (BaseSelectCollection)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public BaseSelectionModel ItemSelected
        {
            get { return (BaseSelectionModel)GetValue(ItemSelectedProperty); }
            set { SetValue(ItemSelectedProperty, value); }
        }

        public int IndexSelected
        {
            get { return (int)GetValue(IndexSelectedProperty); }
            set { SetValue(IndexSelectedProperty, value); }
        }

        /// <summary>
        /// View source taken from the XAML resources, held so the filter is hooked once and the
        /// view can be refreshed after changes.
        /// </summary>
        protected CollectionViewSource Items;

        public AllowDenyList()
        {
            this.InitializeComponent();
            // Resources exist only after InitializeComponent, so the lookup and the filter hook
            // must follow it; a missing "Items" key leaves Items null and the next line throws.
            Items = (CollectionViewSource)this.Resources["Items"];
            Items.Filter += Items_Filter;
        }

        /// <summary>
        /// Equal flags (both false, or both true) make this the neutral list, where only items
        /// neither allowed nor denied pass. Otherwise an item passes when its own flag matches the
        /// list's: Allow=true, Deny=false keeps just items with item.Allow set.
        /// </summary>
        void Items_Filter(object sender, FilterEventArgs e)
        {
            BaseSelectionModel item = (BaseSelectionModel)e.Item;

            if (Allow == Deny)
            {
                e.Accepted = (!item.Allow && !item.Deny);
            }
            else
            {
                e.Accepted = (item.Allow && Allow || item.Deny && Deny);
            }
        }

        private void Left_Click(object sender, RoutedEventArgs e)
        {
            buttonClick(sender, true);
        }

        private void Right_Click(object sender, RoutedEventArgs e)
        {
            buttonClick(sender, false);
        }

        /// <summary>
        /// Cycles an item one step. A set flag is cleared first, whichever button was pressed, so
        /// an allowed or denied item returns to neutral; only a neutral item takes a side, Allow
        /// for the left button and Deny for the right. The cast assumes the sender is a Button
        /// whose DataContext is a BaseSelectionModel.
        /// </summary>
        void buttonClick(object sender, bool leftClick)
        {
            var button = sender as Button;
            var item = (BaseSelectionModel)button.DataContext;

            if (item.Allow)
            {
                item.Allow = false;
            }
            else if (item.Deny)
            {
                item.Deny = false;
            }
            else if (leftClick)
            {
                item.Allow = true;
            }
            else
            {
                item.Deny = true;
            }

            // Refiltering drops the item from this list now that its flags differ; the source
            // collection's change notification is raised afterwards.
            refresh();
            ItemsSource.FireCollectionChanged();
        }

        /// <summary>
        /// Recomputes the button flags and reapplies the filter. The neutral list offers both
        /// sides. The allow list (Allow=true, Deny=false) gets Right=true and Left=false, and the
        /// deny list gets the reverse; this matches buttonClick, where either press on a flagged
        /// item clears it.
        /// </summary>
        public void refresh()
        {
            if (Allow == Deny)
            {
                Left = true;
                Right = true;
            }
            else
            {
                Right = Allow;
                Left = Deny;
            }

            // View stays null while the source has no collection, for instance when Allow or Deny
            // changes before a source is assigned.
            if (Items.View != null)
            {
                Items.View.Refresh();
            }

        }

        /// <summary>
        /// A new selector is built on every read; derived lists override this to pick another
        /// template.
        /// </summary>
        public virtual DataTemplateSelector TemplateSelector
        {
            get { return new BaseTemplateSelector(); }
        }

        /// <summary>
        /// Refresh makes the view pick up the order change from MoveDown; unlike refresh(), this
        /// assumes the view already exists.
        /// </summary>
        private void DownClick(object sender, RoutedEventArgs e)
        {
            var item = (BaseSelectionModel)((Button)sender).DataContext;
            item.MoveDown();
            Items.View.Refresh();
        }

        private void UpClick(object sender, RoutedEventArgs e)
        {
            var item = (BaseSelectionModel)((Button)sender).DataContext;
            item.MoveUp();
            Items.View.Refresh();
        }

        /// <summary>
        /// Shared change callback for Allow and Deny; the cast assumes the property belongs to an
        /// AllowDenyList.
        /// </summary>
        static void AllowDenyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var o = sender as AllowDenyList;
            o.refresh();
        }
    }

    public class AllowDenyListOrder : AllowDenyList
    {
        public AllowDenyListOrder()
        {
            View.Items.SortDescriptions.Add(new SortDescription("Index", ListSortDirection.Ascending));
        }

        public override DataTemplateSelector TemplateSelector
        {
            get { return new OrderTemplateSelector(); }
        }
    }

    /// <summary>
    /// Maps true to NaN, which WPF treats as automatic width, and false to 0, collapsing the
    /// element. It works one way only: ConvertBack throws.
    /// </summary>
    public class BooleanToWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((bool)value) ? double.NaN : 0d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public partial class ItemsController : UserControl
    {
        /// <summary>
        /// Setting this moves the selection-changed handler from the previous ItemsProgress to the
        /// new one through ItemsControlPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ItemsControlProperty =
            DependencyProperty.Register("ItemsControl", typeof(ItemsProgress), typeof(ItemsController), new UIPropertyMetadata(null, ItemsControlPropertyChanged));

        public event EventHandler Add;
        public event EventHandler Delete;

        public ItemsProgress ItemsControl
        {
            get { return (ItemsProgress)GetValue(ItemsControlProperty); }
            set { SetValue(ItemsControlProperty, value); }
        }

        private void ListItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Delete stays usable only while the attached list has a selection.
            DeleteButton.IsEnabled = ItemsControl.SelectedItem != null;
        }

        public ItemsController()
        {
            InitializeComponent();
        }

        private void ClickAdd(object sender, RoutedEventArgs e)
        {
            // The selection is cleared only when a handler exists, just before it runs, so the
            // handler starts with nothing selected.
            if (Add != null)
            {
                ItemsControl.ListItems.SelectedItems.Clear();
                Add(this, null);
            }
        }

        private void ClickDelete(object sender, RoutedEventArgs e)
        {
            if (Utils.AskAreYouSure("Delete"))
            {
                if (Delete != null)
                {
                    // Each round raises Delete for the first selected item, so a handler must take
                    // that item out of the selection or the loop never ends. Nothing happens
                    // unless the confirmation returns true and a handler is attached.
                    while (ItemsControl.SelectedItems.Count > 0)
                    {
                        Delete(this, new EventDeleteItem(ItemsControl.SelectedItems.First()));
                    }
                }
            }
        }

        /// <summary>
        /// Event data naming the single item a Delete handler should remove.
        /// </summary>
        public class EventDeleteItem : EventArgs
        {
            public BayesClassifier.IItemValue Item;

            public EventDeleteItem(BayesClassifier.IItemValue item)
            {
                Item = item;
            }
        }

        /// <summary>
        /// Unhooks the old list before hooking the new one, so a replaced ItemsProgress no longer
        /// drives the Delete button; a null on either side is skipped.
        /// </summary>
        void ItemsControlChanged(ItemsProgress old)
        {
            if (old != null)
            {
                old.ListItems.SelectionChanged -= ListItems_SelectionChanged;
            }

            if (ItemsControl != null)
            {
                ItemsControl.ListItems.SelectionChanged += ListItems_SelectionChanged;
            }
        }

        static void ItemsControlPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ItemsController)d).ItemsControlChanged((ItemsProgress)e.OldValue);
        }

        private void Sort_OnChecked(object sender, RoutedEventArgs e)
        {
            // A null check state counts as unchecked. Checked sorts on "Value" and unchecked on
            // "Name", and the same flag is passed as the second argument.
            var byScore = SortScore.IsChecked ?? false;
            ItemsControl.SetSortField(byScore ? "Value" : "Name", byScore);
        }
    }
}
