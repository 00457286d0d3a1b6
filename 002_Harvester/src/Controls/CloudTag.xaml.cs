/*
 * Displays a weighted word list either as a tag cloud or as a plain list, and reports the clicked
 * word through SelectedWord. The control subscribes to the assigned ItemValuesList's change
 * events. Each change resets the scroll position on Reset, raises WordsCount and pushes the words
 * to whichever view is visible. Position changes from the wheel or the property are debounced
 * through a 500 ms DispatcherTimer before the visible view moves. Switching views clears the
 * selection and resyncs.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BayesClassifier;
using HarvesterCore;

namespace Harvester.Controls
{
    public partial class CloudTag : INotifyPropertyChanged
    {
        public static readonly DependencyProperty SelectedWordsProperty =
            DependencyProperty.Register("SelectedWords", typeof (System.Collections.ObjectModel.ObservableCollection<IItemValue>),
                                        typeof (CloudTag), new UIPropertyMetadata(new System.Collections.ObjectModel.ObservableCollection<IItemValue>()));

        public static readonly DependencyProperty IsListVisibleProperty =
            DependencyProperty.Register("IsListVisible", typeof(bool), typeof(CloudTag), new UIPropertyMetadata(false));

        public static readonly DependencyProperty SelectedWordProperty =
            DependencyProperty.Register("SelectedWord", typeof (string),
                                        typeof(CloudTag), new UIPropertyMetadata(null));

        /// <summary>
        /// Assigning a new list runs WordsDictionaryChanged, which moves the CollectionChanged
        /// subscription to that list.
        /// </summary>
        public static readonly DependencyProperty WeightedWordsDictionaryProperty = DependencyProperty.Register(
            "WeightedWordsDictionary",
            typeof (ItemValuesList),
            typeof (CloudTag),
            new UIPropertyMetadata(new ItemValuesList(), WordsDictionaryChanged));

        /// <summary>
        /// Index of the first word shown; changes reach the views only after the timer delay.
        /// </summary>
        public static readonly DependencyProperty WordsPositionProperty =
            DependencyProperty.Register("WordsPosition", typeof(int), typeof(CloudTag),
                                        new UIPropertyMetadata(0, WordsPositionChanged));

        private DispatcherTimer timer;

        public CloudTag()
        {
            InitializeComponent();
            // Debounce timer: each position change restarts it, so the views move once, 500 ms
            // after the last change.
            timer = new DispatcherTimer();
            timer.Tick += WordsPositionChangedDelayed;
            timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            ListWords.Click += ItemsClick;
            CloudWords.Click += ItemsClick;
            PreviewMouseWheel += CloudTag_PreviewMouseWheel;
            // Each control has its own lists; the words list is hooked by its change callback.
            SelectedWords = new System.Collections.ObjectModel.ObservableCollection<IItemValue>();
            // SetValue with a new instance fires the change callback, which subscribes to the list
            // and syncs the view right away.
            SetValue(WeightedWordsDictionaryProperty, new ItemValuesList());
        }

        /// <summary>
        /// Derived from the list rather than a dependency property, so its change is announced by
        /// hand in the collection handler.
        /// </summary>
        public int WordsCount
        {
            get
            {
                return WeightedWordsDictionary.Count;
            }
        }

        public bool IsListVisible
        {
            get { return (bool)GetValue(IsListVisibleProperty); }
            set { SetValue(IsListVisibleProperty, value); }
        }

        public string SelectedWord
        {
            get { return GetValue(SelectedWordProperty) as string; }
            set
            {
                SetValue(SelectedWordProperty, value);
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<IItemValue> SelectedWords
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<IItemValue>)GetValue(SelectedWordsProperty); }
            set { SetValue(SelectedWordsProperty, value); }
        }

        public ItemValuesList WeightedWordsDictionary
        {
            get { return GetValue(WeightedWordsDictionaryProperty) as ItemValuesList; }
            // Only callers of the CLR setter get this explicit call; bindings and SetValue go
            // through WordsDictionaryChanged instead.
            set
            {
                var old = WeightedWordsDictionary;
                SetValue(WeightedWordsDictionaryProperty, value);
                WordsChanged(old);
            }
        }

        public int WordsPosition
        {
            get { return (int)GetValue(WordsPositionProperty); }
            set
            {
                SetValue(WordsPositionProperty, value);
                WordsPositionChanged();
            }
        }


        /// <summary>
        /// Pushes the whole list and current position to the visible view only; the hidden view
        /// catches up when ViewTypeChanged calls this again.
        /// </summary>
        private void doSync()
        {
            if (IsListVisible)
            {
                ListWords.SetWeightedWords(WeightedWordsDictionary, WordsPosition);
                return;
            }

            CloudWords.SetWeightedWords(WeightedWordsDictionary, WordsPosition);

        }

        private void WeightedWordsDictionary_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A Reset, also sent by WordsChanged for a newly assigned list, restarts scrolling at
            // the first word.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                WordsPosition = 0;
            }

            NotifyPropertyChanged("WordsCount");
            doSync();
        }

        /// <summary>
        /// Timer tick: applies the stored position to the visible view, then announces it.
        /// </summary>
        private void WordsPositionChangedDelayed(object sender, EventArgs e)
        {
            if (IsListVisible)
            {
                ListWords.StartIndex = WordsPosition;
            }
            else
            {
                CloudWords.SetWordsPosition(WordsPosition, false);
            }

            NotifyPropertyChanged("WordsPosition");
        }

        private void CloudTag_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Each wheel step of one line (Delta 120) moves one word, clamped to 0..WordsCount-10
            // so ten words stay in view. At position 5 of 30 words, Delta +120 gives min(6, 20) =
            // 6. With fewer than ten words the upper bound is negative and Max pins the position
            // to 0.
            WordsPosition = Math.Max(0, Math.Min(WordsPosition + (e.Delta / System.Windows.Input.Mouse.MouseWheelDeltaForOneLine), WordsCount - 10));
            NotifyPropertyChanged("WordsPosition");
        }

        /// <summary>
        /// Takes the name from the list's selected item or from the cloud word under the mouse;
        /// when neither exists, SelectedWord keeps its old value.
        /// </summary>
        private void ItemsClick(object sender, EventArgs e)
        {
            if (IsListVisible)
            {
                if (ListWords.SelectedItem != null)
                {
                    SelectedWord = ListWords.SelectedItem.Name;
                }
            }
            else
            {
                if (CloudWords.ItemUnderMouse != null)
                {
                    SelectedWord = CloudWords.ItemUnderMouse.Word.Name;
                }
            }
        }

        /// <summary>
        /// Stop then Start resets the countdown, so rapid changes delay the update rather than
        /// queue ticks.
        /// </summary>
        private void WordsPositionChanged()
        {
            timer.Stop();
            timer.Start();
        }

        /// <summary>
        /// Moves the CollectionChanged handler from the old list to the new one and feeds a
        /// synthetic Reset. This returns the position to 0, raises WordsCount and redraws the
        /// visible view; a null new list is only unhooked.
        /// </summary>
        private void WordsChanged(ItemValuesList old)
        {
            if (old != null)
            {
                old.CollectionChanged -= WeightedWordsDictionary_CollectionChanged;
            }
            if (WeightedWordsDictionary != null)
            {
                WeightedWordsDictionary.CollectionChanged += WeightedWordsDictionary_CollectionChanged;
                WeightedWordsDictionary_CollectionChanged(WeightedWordsDictionary, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Clearing SelectedWord drops a choice made in the other view before the newly visible one
        /// is filled.
        /// </summary>
        private void ViewTypeChanged(object sender, RoutedEventArgs e)
        {
            SelectedWord = null;
            doSync();
        }

        static void WordsDictionaryChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((CloudTag)sender).WordsChanged((ItemValuesList)e.OldValue);
        }

        static void WordsPositionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((CloudTag)sender).WordsPositionChanged();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used for WordsCount, which has no dependency property, and for WordsPosition once the
        /// timer or the wheel applies it.
        /// </summary>
        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
