using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BayesClassifier;
using Newtonsoft.Json;

namespace HarvesterCore.Classifier
{
    /// <summary>
    /// The taught categories and the settings of teaching and classifying. ResolverBayes follows
    /// this list. Written to JSON as an object, so the settings are kept beside the list.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Categories : ObservableCollection<CategoryStorage>
    {
        /// <summary>
        /// Pages taught from each list file in batch learning; zero or less takes the first
        /// file's line count.
        /// </summary>
        [JsonProperty]
        public Int32 MaxBachDocuments { get; set; }

        /// <summary>
        /// Post-processing removes a word as rare when fewer than this share of the category's
        /// documents have it.
        /// </summary>
        [JsonProperty]
        public Double MinDocumentsHaveWord { get; set; } = 0.05;

        /// <summary>
        /// Post-processing removes a word as common when more than this share of the categories
        /// have it.
        /// </summary>
        [JsonProperty]
        public Double MaxCategoriesHaveWord { get; set; } = 0.5;

        /// <summary>
        /// The lowest score (percent) with which a page gets a category.
        /// </summary>
        [JsonProperty]
        public Int32 MinPercent { get; set; } = 10;

        /// <summary>
        /// The most categories a page gets.
        /// </summary>
        [JsonProperty]
        public Int32 MaxCategories { get; set; } = 3;

        /// <summary>
        /// A page gets no more categories once the scores of those it got add up to this percent.
        /// </summary>
        [JsonProperty]
        public Int32 MaxPercent { get; set; } = 90;

        /// <summary>
        /// The common excluded words are also read from ExcludesFile (comma or space separated).
        /// </summary>
        [JsonProperty]
        public Boolean IsExcludesFromFile { get; set; }

        [JsonProperty]
        public String ExcludesFile { get; set; }

        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private List<CategoryStorage> Storages
        {
            get { return new List<CategoryStorage>(this); }
            set
            {
                Clear();
                foreach (CategoryStorage storage in value)
                {
                    Add(storage);
                }
            }
        }

        /// <summary>
        /// Adds storage under name unless a category of that name exists, which is kept.
        /// </summary>
        public Boolean TryAdd(String name, CategoryStorage storage)
        {
            if (this.Any(o => name.Equals(o.Name)))
            {
                return false;
            }
            storage.Name = name;
            Add(storage);
            return true;
        }
    }
}
