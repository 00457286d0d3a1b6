using System.Collections.Generic;
using Caliburn.Micro;

namespace BayesClassifier
{
    /// <summary>
    /// The observable list of IItemValue that the views bind to. A Caliburn BindableCollection, so
    /// its changes reach the views on the UI thread even when batch learning's threads make them;
    /// AddRange and RemoveRange change the list quietly and then raise a single Reset.
    /// </summary>
    public class ItemValuesList : BindableCollection<IItemValue>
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

        /// <summary>
        /// Makes bound views re-read every item, for example the scores that classifying set.
        /// </summary>
        public void Reset()
        {
            Refresh();
        }
    }
}
