/*
 * Shows a StatList chosen by a Type. Setting Source replaces Items with StatList.Get for the new
 * Type.
 */
using System;
using HarvesterCore;

namespace Harvester.Controls
{
    /// <summary>
    /// Interaction logic for StatView.xaml
    /// </summary>
    public partial class StatView
    {
        /// <summary>
        /// The metadata default is a single StatList object, shared by every StatView whose Items
        /// was never set.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ItemsProperty = 
            System.Windows.DependencyProperty.Register("Items", typeof(StatList), typeof(StatView), 
            new System.Windows.UIPropertyMetadata(new StatList()));

        /// <summary>
        /// However Source is set, its change callback refreshes Items.
        /// </summary>
        public static readonly System.Windows.DependencyProperty SourceProperty = System.Windows.DependencyProperty.Register("Source", 
            typeof(Type), 
            typeof(StatView), 
            new System.Windows.UIPropertyMetadata(null, SourceChanged));

        public StatView()
        {
            InitializeComponent();
        }

        public Type Source
        {
            get
            {
                return (Type)GetValue(SourceProperty);
            }
            set
            {
                SetValue(SourceProperty, value);
            }
        }

        private static void SourceChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // A binding or style can change Source without going through its setter. Even then,
            // this callback replaces Items with whatever StatList.Get returns.
            d.SetValue(ItemsProperty, StatList.Get((Type)e.NewValue));
        }

        /// <summary>
        /// Items can also be set directly. A later change to Source then overwrites it.
        /// </summary>
        public StatList Items
        {
            get
            {
                return (StatList)GetValue(ItemsProperty);
            }
            set
            {
                SetValue(ItemsProperty, value);
            }
        }
    }
}
