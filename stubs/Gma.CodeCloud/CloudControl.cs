// Stands in for Gma.CodeCloud's CloudControl (assembly Gma.CodeCloud.Controls), which no package
// registry serves: a plain WPF word cloud.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Gma.CodeCloud.Base.TextAnalyses.Processing;

namespace Gma.CodeCloud.Controls
{
    /// <summary>
    /// A word placed in the cloud.
    /// </summary>
    public class LayoutItem
    {
        public LayoutItem(IWord word)
        {
            Word = word;
        }

        public IWord Word { get; private set; }
    }

    /// <summary>
    /// Shows the heaviest words first, each sized by its weight, from a start position on.
    /// </summary>
    public class CloudControl : ScrollViewer
    {
        /// <summary>
        /// How many words are shown from the position on.
        /// </summary>
        public const int ShownWords = 100;

        private readonly WrapPanel _panel = new WrapPanel();

        private List<IWord> _words = new List<IWord>();

        private int _position = -1;

        public CloudControl()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            Content = _panel;
            MouseLeftButtonUp += (sender, e) =>
            {
                if (Click != null)
                {
                    Click(this, EventArgs.Empty);
                }
            };
        }

        /// <summary>
        /// Raised when the cloud is clicked; ItemUnderMouse tells the word.
        /// </summary>
        public event EventHandler Click;

        /// <summary>
        /// The word under the mouse, or null.
        /// </summary>
        public LayoutItem ItemUnderMouse { get; private set; }

        /// <summary>
        /// Takes the IWord items of words, heaviest first, and shows them from position on.
        /// </summary>
        public void SetWeightedWords(IEnumerable words, int position)
        {
            _words = (words == null ? Enumerable.Empty<IWord>() : words.OfType<IWord>()).OrderByDescending(w => w.Value).ToList();
            _position = -1;
            SetWordsPosition(position, false);
        }

        /// <summary>
        /// Shows the words from position on. The stand-in draws at once, animated or not, and
        /// leaves the words shown as they are when the position is the one shown (CloudTag's
        /// timer repeats it every half second).
        /// </summary>
        public void SetWordsPosition(int position, bool animate)
        {
            if (position == _position)
            {
                return;
            }
            _position = position;
            _panel.Children.Clear();
            ItemUnderMouse = null;
            List<IWord> shown = _words.Skip(Math.Max(0, position)).Take(ShownWords).ToList();
            if (shown.Count == 0)
            {
                return;
            }
            double min = shown.Min(w => w.Value), max = shown.Max(w => w.Value);
            foreach (IWord word in shown.OrderBy(w => w.Name, StringComparer.CurrentCulture))
            {
                // Example: weights 1..5 give sizes 10..40, so the middle weight 3 gets 25.
                TextBlock text = new TextBlock
                {
                    Text = word.Name,
                    ToolTip = word.GetCaption(),
                    FontSize = 10 + (max > min ? (word.Value - min) / (max - min) * 30 : 15),
                    Margin = new Thickness(4, 0, 4, 0),
                    Cursor = Cursors.Hand
                };
                LayoutItem item = new LayoutItem(word);
                text.MouseEnter += (sender, e) => ItemUnderMouse = item;
                text.MouseLeave += (sender, e) => ItemUnderMouse = ItemUnderMouse == item ? null : ItemUnderMouse;
                _panel.Children.Add(text);
            }
        }
    }
}
