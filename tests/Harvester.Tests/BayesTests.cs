using System.IO;
using System.Linq;
using BayesClassifier;
using Xunit;

namespace Harvester.Tests
{
    public class BayesTests
    {
        /// <summary>
        /// Each text is taught as one document of a category with fresh storage.
        /// </summary>
        private static Category Taught(string name, params string[] texts)
        {
            var category = new Category(new CategoryStorage { Name = name });
            foreach (string text in texts)
            {
                category.TeachCategory(new StringReader(text));
            }
            return category;
        }

        [Fact]
        public void TextScoresHighestForTheCategoryItResembles()
        {
            Category sport = Taught("sport", "The team won the football match.", "A late goal, and the team took the cup!");
            Category cooking = Taught("cooking", "Bake the cake in a hot oven.", "Mix flour, sugar and eggs for the cake.");
            // A category taught nothing scores 0, and the taught ones share the whole 100 between
            // them.
            Category empty = Taught("empty");

            Category.Classify(new[] { cooking, sport, empty }, new StringReader("Our team scored a goal in the match"));

            Assert.True(sport.Value > cooking.Value);
            // Scores are percentages: sport and cooking together make 100, to six decimal places.
            Assert.Equal(100, sport.Value + cooking.Value, 6);
            Assert.Equal(0, empty.Value);
        }

        [Fact]
        public void ExcludedWordIsNeitherCountedNorScored()
        {
            var storage = new CategoryStorage { Name = "a" };
            storage.Excluded.Dict.Add("spam");
            var a = new Category(storage);
            a.TeachCategory(new StringReader("spam apple"));
            Category b = Taught("b", "spam pear");

            Assert.False(a.storage.Phrases.ContainsKey("spam"));
            // Of "spam apple" only "apple" is taught, so the category holds one word.
            Assert.Equal(1, a.TotalWords);
            // Scored for b alone, "spam" would give a the higher score.
            Category.Classify(new[] { a, b }, new StringReader("spam spam"));
            // With its only word excluded, nothing tells the two apart, so each gets half.
            Assert.Equal(50, a.Value, 6);
            Assert.Equal(50, b.Value, 6);
        }

        [Fact]
        public void TeachingCountsOccurrencesAndDocuments()
        {
            Category category = Taught("c", "Word, word and more", "word");
            category.TeachPhrase("Added");

            PhraseCount word = category.storage.Phrases["word"];
            // "Word, word" and "word" count as one phrase: case and punctuation are dropped,
            // giving 3 occurrences in 2 documents.
            Assert.Equal(3, word.Count);
            Assert.Equal(2, word.Docs);
            Assert.Equal(1, category.storage.Phrases["and"].Docs);
            // TeachPhrase adds an occurrence but no document.
            Assert.Equal(0, category.storage.Phrases["added"].Docs);
            Assert.Equal(2, category.TotalDocs);
            // Four words from the first text, one from the second and one from TeachPhrase make 6.
            Assert.Equal(6, category.TotalWords);
        }
    }
}
