/*
 * Binds a project's general filter settings to selectable lists of categories, masks and regions.
 * setParent builds one BaseSelectCollection for each kind from the names in config. Each
 * collection's adapter turns a name into a selection model of a given type, and that model reads
 * and writes the project's General settings directly. Before binding, project entries that name a
 * category, mask or region no longer in config are dropped. Categories keep separate allow and
 * deny sets, while masks and regions keep one ordered allow list where deny means absence and the
 * order can be changed.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using BayesClassifier;
using Caliburn.Micro;
using Gma.CodeCloud.Base.TextAnalyses.Processing;
using HarvesterCore;

namespace Harvester.Windows
{
    public class PConfigProjectGeneralModel : ConfigApplicationViewModelBase
    {
        private BaseSelectCollection _regions;
        private BaseSelectCollection _masks;
        private BaseSelectCollection _categories;

        /// <summary>
        /// These properties forward to project.General, so writing them changes the project itself;
        /// MasksEnabled reads and writes General.MasksRequired.
        /// </summary>
        [DataMember]
        public bool CategoriesEnabled { get { return project.General.CategoriesEnabled; } set { project.General.CategoriesEnabled = value; } }

        [DataMember]
        public bool RegionsEnabled { get { return project.General.RegionsEnabled; } set { project.General.RegionsEnabled = value; } }

        [DataMember]
        public bool MasksEnabled { get { return project.General.MasksRequired; } set { project.General.MasksRequired = value; } }

        [DataMember]
        public SortedSet<string> CategoriesAllow { get { return project.General.CategoriesAllow; } set { project.General.CategoriesAllow = value; } }

        [DataMember]
        public SortedSet<string> CategoriesDeny { get { return project.General.CategoriesDeny; } set { project.General.CategoriesDeny = value; } }

        [DataMember]
        public CoreProjectStatCollection MasksAllow { get { return project.General.MasksAllow; } set { project.General.MasksAllow = value; } }

        [DataMember]
        public CoreProjectStatCollection RegionsAllow { get { return project.General.RegionsAllow; } set { project.General.RegionsAllow = value; } }

        /// <summary>
        /// The expander and height settings are the view's own state and are not forwarded to the
        /// project.
        /// </summary>
        [DataMember]
        public bool MasksExpanded { get; set; }

        [DataMember]
        public bool CategoriesExpanded { get; set; }

        [DataMember]
        public bool RegionsExpanded { get; set; }

        [DataMember]
        public GridLength MasksListHeight { get; set; }
        
        [DataMember]
        public GridLength RegionsListHeight { get; set; }

        public BaseSelectCollection Categories
        {
            get { return _categories; }
            set
            {
                _categories = value;
            }
        }

        public BaseSelectCollection Masks
        {
            get
            {
                return _masks;
            }
            set
            {
                _masks = value;
            }
        }

        public BaseSelectCollection Regions
        {
            get { return _regions; }
            set
            {
                _regions = value;
            }
        }

        /// <summary>
        /// Needs project and config from the parent, so it runs after base.setParent. In each block
        /// the collection is built, names are loaded from config, and then the project is pruned.
        /// </summary>
        public override void setParent(IParentedModel parentModel)
        {
            base.setParent(parentModel);

            Categories = new BaseSelectCollection(project, typeof(CategorySelectionModel));
            var categoriesList = new CoreObservableCollection<string>(
                config.Filters.ClassifierCategories.Select(o => o.Name));
            Categories.SetSourceCollection(categoriesList);

            // IntersectWith keeps only the names still among the configured categories, e.g. an
            // allow set {A, B} with categories {A, C} becomes {A}.
            project.General.CategoriesAllow.IntersectWith(categoriesList);
            project.General.CategoriesDeny.IntersectWith(categoriesList);

            Masks = new BaseSelectCollection(project, typeof(MaskSelectionModel));
            var masksList = new CoreObservableCollection<string>(config.Filters.ClassifierMasks.Select(o => o.Name));
            Masks.SetSourceCollection(masksList);
            // Rebuilt rather than filtered in place, keeping the surviving entries in their order;
            // the selection models read General.MasksAllow on each access, so they see the new
            // collection.
            project.General.MasksAllow = new CoreProjectStatCollection(
                project.General.MasksAllow.Where(
                    x => masksList.Contains(x.Name)));

            Regions = new BaseSelectCollection(project, typeof(RegionSelectionModel));
            var regionsList = new CoreObservableCollection<string>(
                config.Filters.ClassifierRegions.Select(o => o.Name));
            Regions.SetSourceCollection(regionsList);
            project.General.RegionsAllow = new CoreProjectStatCollection(
                project.General.RegionsAllow.Where(
                    x => regionsList.Contains(x.Name)));
        }
    }

    /// <summary>
    /// Default selection row with plain properties and moves that do nothing; subclasses override
    /// the members that map onto project settings. The adapter sets General when it makes the row.
    /// </summary>
    public class BaseSelectionModel : Screen
    {
        public CoreProjectGeneral General;

        public virtual bool Allow { get; set; }

        public virtual bool Deny { get; set; }

        public virtual int Occurrences { get; set; }

        public virtual bool IsNotFirst { get; set; }

        public virtual bool IsNotLast { get; set; }

        public virtual void MoveDown()
        {
        }

        public virtual void MoveUp()
        {
        }

        public virtual string Name { get; set; }

        public virtual int Index { get; set; }
    }

    /// <summary>
    /// Row for a mask or region: allowed means the name has an entry in the subclass's
    /// AllowCollection, and that entry's position gives the row's order.
    /// </summary>
    public abstract class FilterSelectionModel : BaseSelectionModel
    {
        private CoreProjectCollStat _parent;

        protected abstract CoreProjectStatCollection AllowCollection { get;  }

        /// <summary>
        /// Reads and writes the Count of the matching entry.
        /// </summary>
        public override int Occurrences
        {
            get
            {
                return parent.Count;
            }
            set
            {
                parent.Count = value;
            }
        }
        /// <summary>
        /// Adding only puts the name into the collection, and the parent lookup finds the entry on
        /// the next read; removing also drops the cached entry.
        /// </summary>
        public override bool Allow
        {
            get { return parent != null; }
            set
            {
                if (value)
                {
                    AllowCollection.Add(Name);
                }
                else
                {
                    AllowCollection.Remove(Name);
                    _parent = null;
                }
            }
        }

        /// <summary>
        /// Deny is not stored anywhere: it is the inverse of Allow, so setting Deny true removes
        /// the entry.
        /// </summary>
        public override bool Deny
        {
            get { return !Allow; }
            set { Allow = !value; }
        }

        public override int Index
        {
            get { return AllowCollection.IndexOf(parent); }
        }

        /// <summary>
        /// True unless this row's entry is at the collection's start (for IsNotLast, at its end);
        /// they report whether a move by one stays inside the collection.
        /// </summary>
        public override bool IsNotFirst { get { return !AllowCollection.First().Equals(parent); } }

        public override bool IsNotLast { get { return !AllowCollection.Last().Equals(parent); } }

        public override void MoveDown()
        {
            Move(1);
        }

        public override void MoveUp()
        {
            Move(-1);
        }

        /// <summary>
        /// Looks up the entry with the same Name once and caches it; while none is found the cache
        /// stays null and the search repeats on each read.
        /// </summary>
        private CoreProjectCollStat parent
        {
            get
            {
                _parent = _parent ?? AllowCollection.FirstOrDefault(o => o.Name.Equals(Name));
                return _parent;
            }
        }

        /// <summary>
        /// Moves the entry by offset positions, e.g. MoveUp at index 2 moves it to index 1.
        /// </summary>
        private void Move(int offset)
        {
            var index = Index;
            AllowCollection.Move(index, index + offset);
        }
    }

    public class MaskSelectionModel : FilterSelectionModel
    {
        protected override CoreProjectStatCollection AllowCollection { get { return General.MasksAllow; } }
    }

    public class RegionSelectionModel : FilterSelectionModel
    {
        protected override CoreProjectStatCollection AllowCollection { get { return General.RegionsAllow; } }
    }

    /// <summary>
    /// Categories use two sets, so Allow and Deny are independent, and both can be true or both
    /// false for one name.
    /// </summary>
    public class CategorySelectionModel : BaseSelectionModel
    {
        public override bool Allow
        {
            get { return General.CategoriesAllow.Contains(this.Name); }
            set
            {
                if (value)
                {
                    // Adding a name already present or removing a missing one leaves the SortedSet
                    // unchanged.
                    General.CategoriesAllow.Add(this.Name);
                }
                else
                {
                    General.CategoriesAllow.Remove(this.Name);
                }
            }
        }

        public override bool Deny
        {
            get { return General.CategoriesDeny.Contains(this.Name);}
            set
            {
                if (value)
                {
                    General.CategoriesDeny.Add(this.Name);
                }
                else
                {
                    General.CategoriesDeny.Remove(this.Name);
                }
            }
        }
    }

    /// <summary>
    /// Bindable list of selection rows filled from a list of names through the adapter;
    /// FireCollectionChanged raises a Reset so that a bound view reloads every row.
    /// </summary>
    public class BaseSelectCollection : BindableCollection<BaseSelectionModel>, ICoreObservableCollection<BaseSelectionModel>
    {
        private BaseCollectionAdapter<BaseSelectionModel> adapter;

        public void FireCollectionChanged()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public BaseSelectCollection(CoreProject coreProject, System.Type modelType)
        {
            adapter = new BaseCollectionAdapter<BaseSelectionModel>(this, coreProject, modelType);
        }

        /// <summary>
        /// Sets the source first, then copies the current names into this collection as new rows.
        /// </summary>
        internal void SetSourceCollection(ICoreObservableCollection<string> names)
        {
            adapter.setSourceCollection(names);
            adapter.CopyListToTarget();
        }
    }

    internal class BaseCollectionAdapter<T> : ObservableCollectionAdapter<T, string> where T : BaseSelectionModel, new()
    {
        private readonly CoreProject coreProject;
        private readonly System.Type modelType;

        public BaseCollectionAdapter(ICoreObservableCollection<T> selectCollection, CoreProject coreProject, System.Type modelType)
        {
            targetCollection = selectCollection;
            this.coreProject = coreProject;
            this.modelType = modelType;
        }

        /// <summary>
        /// Makes a row of the configured model type with Activator, so that type needs a public
        /// parameterless constructor and must derive from T, or the cast throws; the row then gets
        /// the project's General and the name.
        /// </summary>
        public override T old2New(string obj)
        {
            T model = (T)System.Activator.CreateInstance(modelType);
            model.General = coreProject.General;
            model.Name = obj;
            return model;
        }

        /// <summary>
        /// Rows are never turned back into names; any call throws NotSupportedException.
        /// </summary>
        public override string new2Old(T obj)
        {
            throw new System.NotSupportedException();
        }
    }
}
