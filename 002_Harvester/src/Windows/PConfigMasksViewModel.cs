/*
 * Edits the masks in config.Filters.ClassifierMasks through MaskModel wrappers held in MasksList,
 * which bindMasksList refills from the config on setParent and on every MasksList assignment. Each
 * MaskModel writes its fields into its CoreMaskConfiguration. Edits other than the name also run a
 * fresh ResolverMask over the Example text, showing live match results or an error flag. The
 * selected mask gets this view model as parent whenever it is read, so its splitter heights are
 * stored here and shared by all masks.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using Caliburn.Micro;
using HarvesterCore;
using HarvesterCore.Classifier;
using MatchResult = HarvesterCore.ResolverMask.MatchResult;

namespace Harvester.Windows
{
    public class PConfigMasksViewModel : ConfigApplicationViewModelBase
    {
        /// <summary>
        /// Placeholder returned when nothing is selected, so bindings to SelectedMask never see
        /// null.
        /// </summary>
        private static MaskModel nullMask = new MaskModel();

        private MaskModel _selected;

        [DataMember]
        public FilterCollection<MaskModel, CoreMaskConfiguration> MasksList
        {
            get { return _maskList; }
            set { _maskList = value;
            bindMasksList();
            }
        }

        private FilterCollection<MaskModel, CoreMaskConfiguration> _maskList =
            new FilterCollection<MaskModel, CoreMaskConfiguration>();

        [DataMember]
        public GridLength MaskResultsHeight { get; set; }

        [DataMember]
        public GridLength MaskGroupsHeight { get; set; }

        public MaskModel SelectedMask
        {
            // Sets the parent on each read; MaskModel's height properties need it.
            get
            {
                MaskModel selected = _selected == null ? nullMask : _selected;
                selected.setParent(this);
                return selected;
            }
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    NotifyOfPropertyChange(() => SelectedMask);
                }
            }
        }

        public int CurrentMaskType
        {
            get
            {
                return SelectedMask.MaskType;
            }
            set
            {
                SelectedMask.MaskType = value;
            }
        }

        public void MaskAdd()
        {
            string newMask;
            if (NewItemDialog("Mask", out newMask))
            {
                CoreMaskConfiguration storage = new CoreMaskConfiguration(){Name = newMask};
                config.Filters.ClassifierMasks.Add(storage);

                // Looks the new storage up in MasksList by equality; with no match the selection
                // becomes null and the placeholder shows.
                SelectedMask = MasksList.FirstOrDefault(o => o.storage.Equals(storage));
            }
        }

        public void MaskDelete()
        {
            if (Utils.AskAreYouSure("Delete"))
            {
                config.Filters.ClassifierMasks.Remove(SelectedMask.storage);
            }
        }

        public PConfigMasksViewModel()
        {
            
        }

        public override void setParent(IParentedModel parentModel)
        {
            base.setParent(parentModel);
            bindMasksList();
        }

        /// <summary>
        /// Hands the config masks to copyToSource, then raises the change so bindings re-read the
        /// list.
        /// </summary>
        private void bindMasksList()
        {
            _maskList.copyToSource(config.Filters.ClassifierMasks);
            NotifyOfPropertyChange(()=>MasksList);
        }
    }

    public class MaskModel : Screen, FilterModel<CoreMaskConfiguration>
    {
        [DataMember]
        public String MaskName
        {
            get { return storage.Name; }
            set { storage.Name = value; NotifyOfPropertyChange(()=>MaskName); }
        }

        [DataMember]
        public bool ModeHTML
        {
            get { return storage.ModeHTML; }
            set { storage.ModeHTML = value; refreshResults(); }
        }

        [DataMember]
        public String MaskExpression
        {
            get { return storage.Mask; }
            set
            {
                storage.Mask = value;
                NotifyOfPropertyChange(()=>MaskExpression);
                refreshResults(); 
            }
        }

        private MatchResult _selectedResult;

        public MatchResult SelectedResult 
        {
            get { return _selectedResult;}
            set 
            {
                _selectedResult = value;
                NotifyOfPropertyChange(() => SelectedResult);
            }
        }

        private string _example;
        [DataMember]
        public String Example
        {
            get { return _example; }
            set { _example = value; refreshResults(); }
        }

        [DataMember]
        public String Substitution
        {
            get { return storage.Substitute; }
            set { storage.Substitute = value; refreshResults(); }
        }

        /// <summary>
        /// Delegates to the parent, so every mask shares one pair of heights.
        /// </summary>
        public GridLength MaskResultsHeight
        {
            get { return parent.MaskResultsHeight; }
            set { parent.MaskResultsHeight = value; }
        }


        public GridLength MaskGroupsHeight
        {
            get { return parent.MaskGroupsHeight; }
            set { parent.MaskGroupsHeight = value; }
        }

        public bool IsSubstitutionEnabled { get; set; }

        public ObservableCollection<MatchResult> Results { get; set; }

        public bool IsExpressionError { get; set; }

        private int _maskType;

        /// <summary>
        /// Kept on the model, not in storage. Only type 0 enables substitution, and each change
        /// reruns the results.
        /// </summary>
        [DataMember]
        public int MaskType
        {
            get
            {
                return _maskType;
            }
            set
            {
                _maskType = value;
                IsSubstitutionEnabled = value == 0;
                NotifyOfPropertyChange(()=>IsSubstitutionEnabled);
                refreshResults();
            }
        }

        public MaskModel()
        {
            storage = new CoreMaskConfiguration();
            Results = new ObservableCollection<MatchResult>();
            // Type 0, the default, takes a substitution.
            IsSubstitutionEnabled = true;
            // A non-null start value, since refreshResults passes it on.
            _example = "";
        }

        public CoreMaskConfiguration storage { get; set; }

        private ResolverMask maskResolver;

        /// <summary>
        /// Builds a new resolver from storage on each call and replaces Results with its output for
        /// Example. Any exception sets IsExpressionError and empties the current list instead.
        /// </summary>
        private void refreshResults()
        {
            try 
            {
                maskResolver = new ResolverMask(storage, "");
                Results = maskResolver.process(Example);
                IsExpressionError = false;
            }
            catch 
            {
                IsExpressionError = true;
                Results.Clear();
            }

            NotifyOfPropertyChange(() => Results);
            NotifyOfPropertyChange(() => IsExpressionError);
        }

        /// <summary>
        /// Null until setParent; MaskResultsHeight and MaskGroupsHeight dereference it.
        /// </summary>
        private PConfigMasksViewModel parent;

        internal void setParent(PConfigMasksViewModel _parent)
        {
            parent = _parent;
        }
    }
}
