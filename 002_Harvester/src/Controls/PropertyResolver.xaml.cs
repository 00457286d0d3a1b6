/*
 * Mirrors one named property of an arbitrary object into a bindable Target value, and writes
 * Target changes back to that property. Context holds the object, and Source holds the property
 * name. A change to either one reads the property by reflection and stores the result in Target. A
 * change to Target writes it back through the same reflected property. The two paths trigger each
 * other, so setting Target from a read can cause an immediate write-back of the value just read.
 */
using System.Windows;
using System.Windows.Controls;

namespace Harvester.Controls
{
    /// <summary>
    /// Interaction logic for PropertyResolver.xaml
    /// </summary>
    public partial class PropertyResolver
    {
        /// <summary>
        /// Changing Context reloads Target from the property named by Source.
        /// </summary>
        public static readonly DependencyProperty ContextProperty =
            DependencyProperty.Register(
            "Context",
            typeof(object),
            typeof(PropertyResolver),
            new UIPropertyMetadata(null, ContextChanged));

        /// <summary>
        /// Holds the name of the property that reflection looks up on Context.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(
            "Source",
            typeof(string),
            typeof(PropertyResolver),
            new UIPropertyMetadata(null, SourceChanged));

        /// <summary>
        /// Its change callback pushes the new value back into Context, which makes the link
        /// two-way.
        /// </summary>
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register(
            "Target",
            typeof(object),
            typeof(PropertyResolver),
            new UIPropertyMetadata(null, TargetChanged));

        public PropertyResolver()
        {
            InitializeComponent();
        }

        public object Context
        {
            get { return GetValue(ContextProperty); }
            set
            {
                SetValue(ContextProperty, value);
                // The change callback also runs this when the value actually changes, so a set
                // from code can read the property twice.
                SourceChanged();
            }
        }

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set
            {
                SetValue(SourceProperty, value);
                SourceChanged();
            }
        }

        public object Target
        {
            get { return GetValue(TargetProperty); }
            set
            {
                SetValue(TargetProperty, value);
                TargetChanged();
            }
        }

        /// <summary>
        /// Nothing happens until both Context and Source are non-null, so they may be set in either
        /// order.
        /// </summary>
        private void SourceChanged()
        {
            if (Context != null && Source != null)
            {
                // If Source names no property of Context's runtime type, GetProperty returns null
                // and this call throws. Example: Context has Name = "A" and Source = "Name", so
                // Target becomes "A".
                SetValue(
                    TargetProperty,
                    Context.GetType().GetProperty(Source).GetValue(Context));
            }
        }

        private void TargetChanged()
        {
            // if the "Target" changes, we try to update the "Source", from which the "Target originates.
            // we use two-way writing (source -> target, target -> source)
            if (Context != null && Source != null)
            {
                // When a change to Target came from the read above, this writes the same value
                // back. In the example, "A" is written to Name again.
                Context.GetType().GetProperty(Source).SetValue(Context, this.GetValue(TargetProperty));
            }
        }

        /// <summary>
        /// The static callbacks only forward to the instance methods, so values set through
        /// bindings or styles, which skip the CLR setters, take the same path.
        /// </summary>
        private static void ContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PropertyResolver)d).SourceChanged();
        }

        private static void SourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PropertyResolver)d).SourceChanged();
        }

        private static void TargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PropertyResolver)d).TargetChanged();
        }
    }
}
