using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BayesClassifier
{
    /// <summary>
    /// A category of the naive Bayes classifier over the word counts in its storage. Value is the
    /// score that Classify gives it, in percent.
    /// </summary>
    public class Category : IItemValue
    {
        public CategoryStorage storage { get; private set; }

        public Double Value { get; set; }

        public String Name
        {
            get { return storage.Name; }
            set { storage.Name = value; }
        }

        public Int32 TotalDocs
        {
            get { return storage.TotalDocs; }
        }

        public Int32 TotalWords
        {
            get { return storage.TotalWords; }
        }

        public Category(CategoryStorage storage)
        {
            this.storage = storage;
        }

        /// <summary>
        /// Adds one occurrence of a word without a document, so its Docs stays as it was (0 for a
        /// new word).
        /// </summary>
        public void TeachPhrase(String word)
        {
            word = word.ToLowerInvariant();
            lock (storage)
            {
                if (storage.Excluded.Dict.Contains(word))
                {
                    return;
                }
                GetPhrase(word).Count++;
                storage.TotalWords++;
            }
        }

        /// <summary>
        /// Teaches one document: each word's occurrences go to Count, and Docs and TotalDocs grow
        /// by one. Batch learning may teach from two threads, hence the lock.
        /// </summary>
        /// <param name="reader">the document</param>
        /// <param name="excluded">words left out as well as the category's own excluded words</param>
        public void TeachCategory(TextReader reader, ISet<String> excluded = null)
        {
            var counts = new Dictionary<String, Int32>();
            foreach (String word in Words(reader))
            {
                Int32 count;
                counts.TryGetValue(word, out count);
                counts[word] = count + 1;
            }
            lock (storage)
            {
                foreach (var pair in counts)
                {
                    if (storage.Excluded.Dict.Contains(pair.Key) || (excluded != null && excluded.Contains(pair.Key)))
                    {
                        continue;
                    }
                    PhraseCount phrase = GetPhrase(pair.Key);
                    phrase.Count += pair.Value;
                    phrase.Docs++;
                    storage.TotalWords += pair.Value;
                }
                storage.TotalDocs++;
            }
        }

        /// <summary>
        /// Multinomial naive Bayes with add-one smoothing. Sets each category's Value to its
        /// posterior probability in percent; a category without documents gets 0. A word that any
        /// of the categories excludes, or that is in excluded, is left out of the score.
        /// </summary>
        public static void Classify(IEnumerable<Category> categories, TextReader text, ISet<String> excluded = null)
        {
            List<Category> all = categories.ToList();
            all.ForEach(c => c.Value = 0);
            List<Category> taught = all.Where(c => c.TotalDocs > 0).ToList();
            if (taught.Count == 0)
            {
                return;
            }
            Int32 vocabulary = taught.SelectMany(c => c.storage.Phrases.Keys).Distinct().Count();
            Double docs = taught.Sum(c => (Double) c.TotalDocs);
            Double[] scores = taught.Select(c => Math.Log(c.TotalDocs / docs)).ToArray();
            foreach (String word in Words(text))
            {
                if ((excluded != null && excluded.Contains(word)) || all.Any(c => c.storage.Excluded.Dict.Contains(word)))
                {
                    continue;
                }
                for (Int32 i = 0; i < taught.Count; i++)
                {
                    PhraseCount phrase;
                    Int32 count = taught[i].storage.Phrases.TryGetValue(word, out phrase) ? phrase.Count : 0;
                    scores[i] += Math.Log((count + 1.0) / (taught[i].TotalWords + vocabulary));
                }
            }
            // Shifting by the best score keeps Exp from underflowing on long texts.
            Double best = scores.Max();
            Double sum = scores.Sum(s => Math.Exp(s - best));
            for (Int32 i = 0; i < taught.Count; i++)
            {
                taught[i].Value = 100 * Math.Exp(scores[i] - best) / sum;
            }
        }

        /// <summary>
        /// The words of a text: runs of letters and digits, in lower case.
        /// </summary>
        private static IEnumerable<String> Words(TextReader reader)
        {
            var word = new StringBuilder();
            Int32 c;
            do
            {
                c = reader.Read();
                if (c >= 0 && Char.IsLetterOrDigit((Char) c))
                {
                    word.Append(Char.ToLowerInvariant((Char) c));
                }
                else if (word.Length > 0)
                {
                    yield return word.ToString();
                    word.Clear();
                }
            } while (c >= 0);
        }

        private PhraseCount GetPhrase(String word)
        {
            PhraseCount phrase;
            if (!storage.Phrases.TryGetValue(word, out phrase))
            {
                phrase = new PhraseCount();
                storage.Phrases.Add(word, phrase);
            }
            return phrase;
        }
    }

    /// <summary>
    /// A stand-alone category that counts the words of a text, for the loaded-text word list.
    /// </summary>
    public class EnumerableCategory : Category
    {
        public EnumerableCategory(String name, ExcludedWords excluded)
            : base(new CategoryStorage { Name = name, Excluded = excluded })
        {
        }
    }
}
