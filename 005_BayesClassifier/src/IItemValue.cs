using System;

namespace BayesClassifier
{
    /// <summary>
    /// A named value shown by the lists and clouds: a category with its score, a word with its
    /// count, a region, a statistic.
    /// </summary>
    public interface IItemValue
    {
        String Name { get; set; }
        Double Value { get; set; }
    }

    /// <summary>
    /// A word with a count, as batch post-processing reports the common words.
    /// </summary>
    public class Word : IItemValue
    {
        public String Name { get; set; }
        public Double Value { get; set; }

        public Word(String name, Int32 count)
        {
            Name = name;
            Value = count;
        }
    }
}
