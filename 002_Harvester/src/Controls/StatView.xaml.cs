using System;
using HarvesterCore;

namespace Harvester.Controls
{
    /// <summary>
    /// Interaction logic for StatView.xaml
    /// </summary>
    public partial class StatView
    {
        public static readonly System.Windows.DependencyProperty ItemsProperty = 
            System.Windows.DependencyProperty.Register("Items", typeof(StatList), typeof(StatView), 
            new System.Windows.UIPropertyMetadata(new StatList()));

        /// <summary>
        /// The property is registered under the name "Source1", not "Source".
        /// </summary>
        public static readonly System.Windows.DependencyProperty SourceProperty = System.Windows.DependencyProperty.Register("Source1", 
            typeof(Type), 
            typeof(StatView), 
            new System.Windows.UIPropertyMetadata(null));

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
                // Items is refreshed only through this setter, because SourceProperty has no
                // change callback.
                SetValue(ItemsProperty, StatList.Get(this.Source));
            }
        }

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
