/*
 * Lets a user edit the Bayes classifier settings kept in config.Filters. These are the categories
 * and their learned phrases, the common and per-category excluded words, and the numeric limits,
 * most of them plain pass-through properties onto that config. setParent must run before
 * CategoriesList, DataAnalyze or either CategoryTeach is used, because it creates the
 * ResolverBayes classifier from config.Filters. The selected category feeds ViewCategory, which
 * refreshCategoryCloud rebuilds. Text in DataView feeds ViewWords through refreshDataCloud,
 * guarded by the _isCloudUpdated flag. Deleting and excluding words edits the phrase and exclusion
 * sets in place, then forces bindings to re-read them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using BayesClassifier;
using Caliburn.Micro;
using Gma.CodeCloud.Base.TextAnalyses.Processing;
using static Harvester.Controls.ItemsController;
using Harvester.CoreLocalization;
using HarvesterCore;
using HarvesterCore.Classifier;

namespace Harvester.Windows
{
    public class PConfigCategoriesViewModel : ConfigApplicationViewModelBase
    {
        #region Variables

        private bool _isDataLoaded = false;
        /// <summary>
        /// False once DataView changes; refreshDataCloud sets it true and returns early while it
        /// stays true.
        /// </summary>
        private bool _isCloudUpdated = false;

        /// <summary>
        /// Null until setParent creates it.
        /// </summary>
        private ResolverBayes classifier;

        /// <summary>
        /// Shared placeholder returned by SelectedCategory when nothing is selected, so the casts
        /// in SelectedCategoryStorage and SelectedCategoryExcluded still find a BayesCategoryModel
        /// with a storage to read.
        /// </summary>
        private static BayesCategoryModel _nullCategory = new BayesCategoryModel { bayesCategory = new BayesClassifier.Category(new BayesClassifier.CategoryStorage()) };

        private BayesCategoryModel selected = null;

        #endregion

        #region Model

        [DataMember]
        public HarvesterCore.Classifier.Categories baseCategories
        {
            get
            {
                return config.Filters.ClassifierCategories;
            }
            set
            {
                config.Filters.ClassifierCategories = value;
            }
        }

        [DataMember]
        public SortedSet<string> ExcludedWords
        {
            get
            {
                return config.Filters.ClassifierExcludedWords;
            }
            set
            {
                config.Filters.ClassifierExcludedWords = value;
                NotifyOfPropertyChange(() => ExcludedWords);
            }
        }

        /// <summary>
        /// The slider value is truncated on write, so 12.9 is stored as 12; MinPercent,
        /// MaxCategories and MaxPercent do the same.
        /// </summary>
        [DataMember]
        public double MaxBachDocuments
        {
            get
            {
                return config.Filters.ClassifierCategories.MaxBachDocuments;
            }
            set
            {
                config.Filters.ClassifierCategories.MaxBachDocuments = (int) value;
            }
        }

        /// <summary>
        /// Unlike the integer limits, this one is written without a cast.
        /// </summary>
        [DataMember]
        public double MinDocumentsHaveWord
        {
            get
            {
                return config.Filters.ClassifierCategories.MinDocumentsHaveWord;
            }
            set
            {
                config.Filters.ClassifierCategories.MinDocumentsHaveWord = value;
            }
        }

        [DataMember]
        public double MaxCategoriesHaveWord
        {
            get
            {
                return config.Filters.ClassifierCategories.MaxCategoriesHaveWord;
            }
            set
            {
                config.Filters.ClassifierCategories.MaxCategoriesHaveWord = value;
            }
        }

        [DataMember]
        public double MinPercent
        {
            get
            {
                return config.Filters.ClassifierCategories.MinPercent;
            }
            set
            {
                config.Filters.ClassifierCategories.MinPercent = (int) value;
            }
        }

        [DataMember]
        public double MaxCategories
        {
            get
            {
                return config.Filters.ClassifierCategories.MaxCategories;
            }
            set
            {
                config.Filters.ClassifierCategories.MaxCategories = (int) value;
            }
        }

        [DataMember]
        public double MaxPercent
        {
            get
            {
                return config.Filters.ClassifierCategories.MaxPercent;
            }
            set
            {
                config.Filters.ClassifierCategories.MaxPercent = (int) value;
            }
        }

        [DataMember]
        public GridLength CategoryExcludedHeight { get; set; }

        [DataMember]
        public GridLength CategoriesHeight { get; set; }

        private PConfigCategoriesBatchModel _categoriesBatch;

        [DataMember]
        public PConfigCategoriesBatchModel CategoriesBatch
        {
            get { return _categoriesBatch; }
            set
            {
                _categoriesBatch = value;
            }
        }

        #endregion

        #region Views

        public ItemValuesList CategoriesList
        {
            get
            {
                return classifier.Items;
            }
        }

        public bool IsDataLoaded
        {
            get
            {
                return _isDataLoaded;
            }
            set
            {
                _isDataLoaded = value;
                NotifyOfPropertyChange(() => IsDataLoaded);
            }
        }

        public bool IsCategorySelected { get; set; }
        public bool IsWordSelected { get; set; }

        private string _lastSelectedWord;
        /// <summary>
        /// CategoryDeleteWords assigns null here after a removal, which also turns IsWordSelected
        /// off.
        /// </summary>
        public string SelectedWord
        {
            get
            {
                return _lastSelectedWord;
            }
            set
            {
                _lastSelectedWord = value;
                IsWordSelected = _lastSelectedWord != null;
                NotifyOfPropertyChange(()=> IsWordSelected);
                NotifyOfPropertyChange(() => SelectedWord);
            }
        }

        public ObservableCollection<IItemValue> SelectedWords { get; set; }

        /// <summary>
        /// Switching on merges the words of ExcludesFile into ExcludedWords; switching off leaves
        /// merged words in place, since nothing removes them.
        /// </summary>
        [DataMember]
        public bool IsExcludesFromFile
        {
            get
            {
                return config.Filters.ClassifierCategories.IsExcludesFromFile;
            }
            set
            {
                config.Filters.ClassifierCategories.IsExcludesFromFile = value;
                NotifyOfPropertyChange(() => IsExcludesFromFile);
                if (value)
                {
                    UpdateCommonExcludes();
                }
            }
        }

        /// <summary>
        /// Any non-null path asks for a reload, which UpdateCommonExcludes ignores unless
        /// IsExcludesFromFile is on.
        /// </summary>
        [DataMember]
        public string ExcludesFile
        {
            get
            {
                return config.Filters.ClassifierCategories.ExcludesFile;
            }
            set
            {
                config.Filters.ClassifierCategories.ExcludesFile = value;
                if (value != null)
                {
                    UpdateCommonExcludes();
                }
            }
        }

        private string _dataView;
        /// <summary>
        /// Every assignment marks the data cloud stale, even with the same text, and IsDataLoaded
        /// becomes true only for non-empty text.
        /// </summary>
        public string DataView
        {
            get { return _dataView; }
            set { _isCloudUpdated = false;
                _dataView = value;
                NotifyOfPropertyChange(() => DataView);
                IsDataLoaded = !string.IsNullOrEmpty(_dataView);
            }
        }

        public ItemValuesList ViewCategory { get; set; }
        public ItemValuesList ViewWords { get; set; }
        public BayesClassifier.CategoryStorage SelectedCategoryStorage
        {
            get
            {
                return ((BayesCategoryModel) SelectedCategory).bayesCategory.storage;
            }
        }

        public IItemValue SelectedCategory
        {
            get
            {
                return selected ?? _nullCategory;
            }
            // Compares by reference against the wrapped Category, so choosing the current item
            // again skips the refresh. A new value must be a BayesClassifier.Category, as
            // CategoryAdd also assumes of CategoriesList items, or the cast throws. Passing null
            // while nothing is selected still enters the block and rebuilds ViewCategory from the
            // placeholder. IsCategorySelected is updated on every assignment.
            set
            {
                if (selected == null || (object) selected.bayesCategory != value)
                {
                    if (value == null)
                    {
                        selected = null;
                    }
                    else
                    {
                        selected = new BayesCategoryModel();
                        selected.bayesCategory = (BayesClassifier.Category) value;
                    }

                    refreshCategoryCloud();
                    NotifyOfPropertyChange(()=> ViewCategory);
                    NotifyOfPropertyChange(() => SelectedCategory);
                    NotifyOfPropertyChange(() => SelectedCategoryStorage);
                    NotifyOfPropertyChange(() => SelectedCategoryExcluded);
                }
                IsCategorySelected = value != null;
                NotifyOfPropertyChange(() => IsCategorySelected);
            }
        }

        /// <summary>
        /// CategoryDeleteWords adds to this set in place; RefreshExcluded reassigns it so bindings
        /// re-read it.
        /// </summary>
        public SortedSet<string> SelectedCategoryExcluded
        {
            get
            {
                return ((BayesCategoryModel) SelectedCategory).bayesCategory.storage.Excluded.Dict;
            }
            set
            {
                ((BayesCategoryModel) SelectedCategory).bayesCategory.storage.Excluded.Dict = value;
                NotifyOfPropertyChange(() => SelectedCategoryExcluded);
            }
        }

        #endregion

        #region PConfigCategoriesViewModel

        /// <summary>
        /// _isCloudUpdated starts true, so refreshDataCloud does nothing until DataView is first
        /// assigned.
        /// </summary>
        public PConfigCategoriesViewModel()
        {
            IsDataLoaded = false;
            IsCategorySelected = false;
            ViewCategory = new ItemValuesList();
            ViewWords = new ItemValuesList();
            _categoriesBatch = new PConfigCategoriesBatchModel(this);
            SelectedWords = new ObservableCollection<IItemValue>();
            IsWordSelected = false;
            _isCloudUpdated = true;
        }

        #endregion

        #region List Commands

        /// <summary>
        /// Teaches the phrase to the selected category, or to the shared placeholder when none is
        /// selected; ViewCategory is rebuilt even when the dialog is cancelled.
        /// </summary>
        public void WordAdd()
        {
            string newWord;
            if (NewItemDialog("Word", out newWord))
            {
                ((BayesCategoryModel) SelectedCategory).bayesCategory.TeachPhrase(newWord);
            }
            refreshCategoryCloud();
        }

        /// <summary>
        /// Adds the new storage to the config, then selects the classifier item whose storage
        /// equals it. If none matches, FirstOrDefault yields null and the selection is cleared.
        /// </summary>
        public void CategoryAdd()
        {
            string newCategory;
            if (NewItemDialog("Category", out newCategory))
            {
                BayesClassifier.CategoryStorage storage = new BayesClassifier.CategoryStorage { Name = newCategory };
                baseCategories.Add(storage);

                SelectedCategory = CategoriesList.FirstOrDefault(o => ((BayesClassifier.Category)o).storage.Equals(storage));
            }
        }

        /// <summary>
        /// Expects the item to be a ResolverCategory and removes its storage from the config
        /// categories.
        /// </summary>
        public void CategoryDelete(EventDeleteItem item)
        {
            config.Filters.ClassifierCategories.Remove(((ResolverCategory)item.Item).storage);
        }

        #endregion

        #region Commands

        /// <summary>
        /// TryAdd first offers a blank storage under the name before the classifier is taught. The
        /// category view is rebuilt only when the taught name is the selected one.
        /// </summary>
        internal void CategoryTeach(string name, string data)
        {
            BayesClassifier.CategoryStorage storage = new BayesClassifier.CategoryStorage();
            baseCategories.TryAdd(name, storage);
            classifier.TeachCategory(name, new StringReader(data));

            if (selected != null && name.Equals(selected.Name))
            {
                refreshCategoryCloud();
            }
        }

        /// <summary>
        /// Does nothing without a selection; StringReader throws if DataView is null.
        /// </summary>
        public void CategoryTeach()
        {
            if (selected != null)
            {
                classifier.TeachCategory(selected.Name, new StringReader(DataView));
                refreshCategoryCloud();
            }
        }

        /// <summary>
        /// Matches the given words to ViewCategory entries by Name, keeping ViewCategory's order
        /// and ignoring names not shown there. Each match is removed from the selected category's
        /// phrases and, when exclude is set, added to that category's excluded set.
        /// </summary>
        public void CategoryDeleteWords(IEnumerable<IItemValue> words, bool exclude)
        {
            var wordsToDelete = ViewCategory.Join(words,
                viewItem => viewItem.Name, selectedItem => selectedItem.Name, (viewItem, selectedItem) => viewItem).ToList();

            if (wordsToDelete != null)
            {
                foreach (var o in wordsToDelete)
                {
                    selected.bayesCategory.storage.Phrases.Remove(o.Name);
                    if (exclude)
                    {
                        SelectedCategoryExcluded.Add(o.Name);
                    }
                }
                ViewCategory.RemoveRange(wordsToDelete);
                SelectedWord = null;
                NotifyOfPropertyChange(() => SelectedCategoryStorage);
            }
            // exclude doubles as selectedOnly: an exclusion refreshes only the category set, while
            // a plain delete refreshes both sets.
            RefreshExcluded(exclude);
        }

        /// <summary>
        /// Removes each word from every category's phrases, optionally adding it to the common
        /// excluded set, then clears it from the selected category's view. The list copy is taken
        /// before any change, so the last call gets the original words even if the source
        /// collection changes meanwhile. exclude is not passed on, so common exclusions never enter
        /// the category's own set.
        /// </summary>
        public void CommonDeleteWords(IEnumerable<IItemValue> words, bool exclude)
        {
            var prepared = words.ToList();
            foreach (var word in words)
            {
                if (exclude)
                {
                    ExcludedWords.Add(word.Name);
                }
                foreach (BayesClassifier.CategoryStorage category in baseCategories)
                {
                    category.Phrases.Remove(word.Name);
                }
            }
            CategoryDeleteWords(prepared, false);
        }

        public void CategoryExclude()
        {
            CategoryDeleteWords(SelectedWords, true);
        }

        public void CommonExclude()
        {
            CommonDeleteWords(SelectedWords, true);
        }

        public void CategoryDeleteWords()
        {
            CategoryDeleteWords(SelectedWords, false);
        }

        public void CommonDeleteWords()
        {
            CommonDeleteWords(SelectedWords, false);
        }

        /// <summary>
        /// The sets are edited in place, and SortedSet raises no change events, so each is set to
        /// null and back to fire NotifyOfPropertyChange. For that moment the config holds null.
        /// </summary>
        public void RefreshExcluded(bool selectedOnly = false)
        {
            if (!selectedOnly)
            {
                SortedSet<string> common = ExcludedWords;
                ExcludedWords = null;
                ExcludedWords = common;
            }

            SortedSet<string> categoryExcluded = SelectedCategoryExcluded;
            SelectedCategoryExcluded = null;
            SelectedCategoryExcluded = categoryExcluded;
        }

        /// <summary>
        /// Resetting CategoriesList makes the bound category list re-read the values the analysis
        /// set.
        /// </summary>
        public void DataAnalyze()
        {
            classifier.Analyze(new StringReader(DataView));
            CategoriesList.Reset();
        }

        /// <summary>
        /// A null filename means the dialog was cancelled. A null from LoadFile skips the rebuild,
        /// but the DataView setter has already cleared IsDataLoaded and marked the cloud stale.
        /// </summary>
        public void DataLoad()
        {
            string filename = Utils.ShowOpenFileDialog(LocalizationCore.GetLocString("DataLoad"), Utils.GetAllFilesFilter(), null);
            if (filename != null)
            {
                DataView = Utils.LoadFile(filename, Log);
                if (DataView != null)
                {
                    refreshDataCloud();
                }
            }
        }

        /// <summary>
        /// Write-only hook: any tab change asks for a data cloud rebuild, which does nothing unless
        /// DataView changed since the last one.
        /// </summary>
        public int SelectedTab
        {
            set
            {
                refreshDataCloud();
            }
        }

        #endregion

        #region Utils

        /// <summary>
        /// Lists phrases by count, highest first: counts a=3 and b=7 give b, then a.
        /// </summary>
        private void refreshCategoryCloud()
        {
            ViewCategory.Clear();
            ViewCategory.AddRange(
                SelectedCategoryStorage.Phrases.Select(pair => new WordPairAdapter(pair)).OrderByDescending(o => o.Value));
        }

        private void refreshDataCloud()
        {
            if (_isCloudUpdated)
            {
                return;
            }
            _isCloudUpdated = true;
            // A throwaway category built with the common excluded words counts the words of
            // DataView; only its phrase counts are kept, sorted as in the category view.
            EnumerableCategory category = new EnumerableCategory("", new BayesClassifier.ExcludedWords(config.Filters.ClassifierExcludedWords));
            // A text that failed to load (null) has no words.
            category.TeachCategory(new StringReader(DataView ?? ""));
            ViewWords.Clear();
            ViewWords.AddRange(category.storage.Phrases.Select(pair => new WordPairAdapter(pair)).OrderByDescending(o => o.Value));
        }

        #endregion

        #region Setup

        /// <summary>
        /// Only merges: the text is split at every comma and every space character, so "a,b c" adds
        /// a, b and c. Null or blank text adds nothing.
        /// </summary>
        private void UpdateCommonExcludes()
        {
            if (IsExcludesFromFile)
            {
                string text = CoreWorkspace.LoadFile(ExcludesFile);
                if (!string.IsNullOrWhiteSpace(text))
                {
                    foreach (string word in text.Split(", ".ToCharArray()))
                    {
                        ExcludedWords.Add(word);
                    }
                }
            }
        }

        /// <summary>
        /// base.setParent runs ahead of the steps that read config. The classifier is rebuilt from
        /// config.Filters on every call, and the batch model is parented last.
        /// </summary>
        public override void setParent(IParentedModel parentModel)
        {
            base.setParent(parentModel);
            UpdateCommonExcludes();
            classifier = new ResolverBayes(config.Filters);
            _categoriesBatch.setParent(this);
        }

        #endregion
    }

    /// <summary>
    /// Adapts a BayesClassifier.Category to IItemValue, forwarding Name and Value with change
    /// notifications from Caliburn.Micro's Screen; bayesCategory must be set before either is read.
    /// </summary>
    public class BayesCategoryModel : Screen, IItemValue
    {
        public BayesClassifier.Category bayesCategory { get; set; }

        public string Name
        {
            get
            {
                return bayesCategory.Name;
            }
            set
            {
                bayesCategory.Name = value;
                NotifyOfPropertyChange(() => Name);
            }
        }

        public double Value
        {
            get
            {
                return bayesCategory.Value;
            }
            set
            {
                bayesCategory.Value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }
    }

    /// <summary>
    /// Presents one phrase and its count as an IItemValue and IWord.
    /// </summary>
    public class WordPairAdapter : IWord, IComparable<IWord>, IItemValue
    {
        private KeyValuePair<string, PhraseCount> _pair;

        public WordPairAdapter(KeyValuePair<string, PhraseCount> pair)
        {
            _pair = pair;
        }

        public string Name
        {
            get
            {
                return _pair.Key;
            }
            // Empty setter: a pair's key can't change, so renames are dropped.
            set
            {
            }
        }

        public double Value
        {
            get
            {
                return _pair.Value.Count;
            }
            // This assignment through KeyValuePair.Value compiles only if PhraseCount is a
            // reference type, so the write reaches the count object the phrase store holds. The
            // value is truncated, so 4.8 becomes 4.
            set
            {
                _pair.Value.Count = (int) value;
            }
        }

        /// <summary>
        /// A Value of 5 gives "5 - occurrences".
        /// </summary>
        public string GetCaption()
        {
            return string.Format("{0} - occurrences", Value);
        }

        /// <summary>
        /// Orders by count ascending; the word lists sort with OrderByDescending on Value instead.
        /// </summary>
        public int CompareTo(IWord other)
        {
            return Value.CompareTo(other.Value);
        }
    }
}
