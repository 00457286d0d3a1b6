using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace BayesClassifier
{
    /// <summary>
    /// The observable list of IItemValue that the views bind to. AddRange and RemoveRange change
    /// the list quietly and then raise a single Reset.
    /// </summary>
    public class ItemValuesList : ObservableCollection<IItemValue>
    {
        public static ItemValuesList EmptyList = new ItemValuesList();

        public ItemValuesList()
        {
        }

        public ItemValuesList(IEnumerable<IItemValue> items) : base(items)
        {
        }

        public static ItemValuesList GetListFrom(IEnumerable<IItemValue> items)
        {
            return new ItemValuesList(items);
        }

        public void AddRange(IEnumerable<IItemValue> items)
        {
            CheckReentrancy();
            foreach (IItemValue item in items)
            {
                Items.Add(item);
            }
            Reset();
        }

        public void RemoveRange(IEnumerable<IItemValue> items)
        {
            CheckReentrancy();
            foreach (IItemValue item in items)
            {
                Items.Remove(item);
            }
            Reset();
        }

        /// <summary>
        /// Makes bound views re-read every item, for example the scores that classifying set.
        /// </summary>
        public void Reset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
