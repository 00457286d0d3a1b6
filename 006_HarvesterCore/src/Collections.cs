using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace HarvesterCore
{
    /// <summary>
    /// An observable list. Asks only for what ObservableCollection (and so Caliburn's
    /// BindableCollection) already has, so a BindableCollection subclass satisfies it as it is.
    /// </summary>
    public interface ICoreObservableCollection<T> : IList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
    }

    public class CoreObservableCollection<T> : ObservableCollection<T>, ICoreObservableCollection<T>
    {
        public CoreObservableCollection(IEnumerable<T> items) : base(items)
        {
        }
    }

    /// <summary>
    /// Mirrors a source list of TOld into a target list of TNew, made by old2New. The target is
    /// filled by CopyListToTarget and then follows the source's adds, removes, moves, replaces
    /// and clears. new2Old is for subclasses' own use: the adapter never calls it.
    /// </summary>
    public abstract class ObservableCollectionAdapter<TNew, TOld>
    {
        protected ICoreObservableCollection<TNew> targetCollection;

        private ICoreObservableCollection<TOld> _source;

        public abstract TNew old2New(TOld obj);

        public abstract TOld new2Old(TNew obj);

        public void SetTargetCollection(ICoreObservableCollection<TNew> target)
        {
            targetCollection = target;
        }

        public void setSourceCollection(ICoreObservableCollection<TOld> source)
        {
            if (_source != null)
            {
                _source.CollectionChanged -= SourceChanged;
            }
            _source = source;
            _source.CollectionChanged += SourceChanged;
        }

        /// <summary>
        /// Refills the target from the source. Both must be set.
        /// </summary>
        public void CopyListToTarget()
        {
            targetCollection.Clear();
            foreach (TOld item in _source.ToList())
            {
                targetCollection.Add(old2New(item));
            }
        }

        private void SourceChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            if (targetCollection == null)
            {
                return;
            }
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (Int32 i = 0; i < e.NewItems.Count; i++)
                    {
                        targetCollection.Insert(e.NewStartingIndex + i, old2New((TOld)e.NewItems[i]));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (Int32 i = 0; i < e.OldItems.Count; i++)
                    {
                        targetCollection.RemoveAt(e.OldStartingIndex);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    targetCollection[e.NewStartingIndex] = old2New((TOld)e.NewItems[0]);
                    break;
                case NotifyCollectionChangedAction.Move:
                    TNew moved = targetCollection[e.OldStartingIndex];
                    targetCollection.RemoveAt(e.OldStartingIndex);
                    targetCollection.Insert(e.NewStartingIndex, moved);
                    break;
                default:
                    CopyListToTarget();
                    break;
            }
        }
    }

    /// <summary>
    /// A model that edits one stored filter.
    /// </summary>
    public interface FilterModel<T>
    {
        T storage { get; set; }
    }

    /// <summary>
    /// Models of a source list of stored filters: one TModel per storage, in the source's order.
    /// copyToSource binds the list to a source; from then on a model appears for each storage
    /// added to the source and goes when its storage is removed. A model added to the list
    /// itself (as when it is read from JSON) puts its storage into the source.
    /// </summary>
    public class FilterCollection<TModel, TStorage> : ObservableCollection<TModel>
        where TModel : class, FilterModel<TStorage>, new()
    {
        private ObservableCollection<TStorage> _source;

        private Boolean _following;

        /// <summary>
        /// Binds the list to source. Storages of models already in the list that the source
        /// lacks are added to it first, so models read before the source was known are kept.
        /// </summary>
        public void copyToSource(ObservableCollection<TStorage> source)
        {
            if (_source != null)
            {
                _source.CollectionChanged -= SourceChanged;
            }
            _source = source;
            foreach (TModel model in this.Where(m => !source.Contains(m.storage)).ToList())
            {
                source.Add(model.storage);
            }
            source.CollectionChanged += SourceChanged;
            SourceChanged(source, null);
        }

        /// <summary>
        /// Adds and removes are followed item by item, anything else rebuilds the list (keeping
        /// the models of storages still there).
        /// </summary>
        private void SourceChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            _following = true;
            try
            {
                if (e != null && e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (TStorage storage in e.NewItems.Cast<TStorage>().Where(s => ModelOf(s) == null))
                    {
                        Add(new TModel { storage = storage });
                    }
                }
                else if (e != null && e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (TStorage storage in e.OldItems)
                    {
                        Remove(ModelOf(storage));
                    }
                }
                else
                {
                    List<TModel> models = _source.Select(s => ModelOf(s) ?? new TModel { storage = s }).ToList();
                    Clear();
                    models.ForEach(Add);
                }
            }
            finally
            {
                _following = false;
            }
        }

        private TModel ModelOf(TStorage storage)
        {
            return this.FirstOrDefault(m => Equals(m.storage, storage));
        }

        protected override void InsertItem(Int32 index, TModel item)
        {
            base.InsertItem(index, item);
            if (!_following && _source != null && !_source.Contains(item.storage))
            {
                _source.Add(item.storage);
            }
        }

        protected override void RemoveItem(Int32 index)
        {
            TStorage storage = this[index].storage;
            base.RemoveItem(index);
            if (!_following && _source != null)
            {
                _source.Remove(storage);
            }
        }
    }
}
