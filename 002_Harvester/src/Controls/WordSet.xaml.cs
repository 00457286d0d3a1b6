/*
 * Shows a sorted set of words as comma-separated text and rebuilds the set from what is typed.
 * Property changes, such as from a binding, rewrite the text through doSync, while text edits go
 * through the Set setter, whose ignoreChange flag keeps that change from rewriting the text being
 * typed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Harvester.Controls
{
    /// <summary>
    /// Interaction logic for WordSet.xaml
    /// </summary>
    public partial class WordSet : UserControl
    {
        /// <summary>
        /// True only while the Set setter runs SetValue, so the change callback it triggers leaves
        /// txt alone.
        /// </summary>
        private bool ignoreChange;

        public WordSet()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Binds two ways by default, so typed sets go back to the source and the binding stays.
        /// </summary>
        public static readonly DependencyProperty WordSetProperty =
            DependencyProperty.Register("Set", typeof(SortedSet<string>), typeof(WordSet), new FrameworkPropertyMetadata(new SortedSet<string>(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, WordSetChanged));

        private static void WordSetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            WordSet ws = sender as WordSet;
            ws.doSync();
        }

        private void doSync()
        {
            if (ignoreChange)
            {
                return;
            }
            
            if (Set == null)
            {
                txt.Text = "";
                return;
            }
            // SortedSet keeps the words sorted and unique, so {"b","a"} shows as "a, b".
            txt.Text = String.Join(", ", Set);
        }

        public SortedSet<string> Set
        {
            get { return GetValue(WordSetProperty) as SortedSet<string>; }
            set
            {
                ignoreChange = true;
                SetValue(WordSetProperty, value);
                ignoreChange = false;
            }
        }

        private void txt_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each piece is trimmed and duplicates collapse, so "b, a, b" gives {"a","b"}, and
            // empty text gives a set holding one empty string.
            Set = new SortedSet<string>(txt.Text.Split(',').Select(s => s.Trim()));
        }
    }
}
