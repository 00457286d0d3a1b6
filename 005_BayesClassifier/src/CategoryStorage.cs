using System;
using System.Collections.Generic;

namespace BayesClassifier
{
    /// <summary>
    /// How often a word was taught to a category: all its occurrences (Count) and the documents
    /// it appeared in (Docs). A word added by hand has Docs 0.
    /// </summary>
    public class PhraseCount
    {
        public Int32 Count { get; set; }
        public Int32 Docs { get; set; }
    }

    /// <summary>
    /// The words that teaching skips and classifying ignores.
    /// </summary>
    public class ExcludedWords
    {
        public SortedSet<String> Dict { get; set; }

        public ExcludedWords(SortedSet<String> dict)
        {
            Dict = dict;
        }
    }

    /// <summary>
    /// What a category has learnt; saved with the project as JSON.
    /// </summary>
    public class CategoryStorage
    {
        public String Name { get; set; }
        public SortedDictionary<String, PhraseCount> Phrases { get; set; }
        public ExcludedWords Excluded { get; set; }

        /// <summary>
        /// The documents taught.
        /// </summary>
        public Int32 TotalDocs { get; set; }

        /// <summary>
        /// The word occurrences taught, excluded words left out.
        /// </summary>
        public Int32 TotalWords { get; set; }

        public CategoryStorage()
        {
            Phrases = new SortedDictionary<String, PhraseCount>();
            Excluded = new ExcludedWords(new SortedSet<String>());
        }
    }
}
