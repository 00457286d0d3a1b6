using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Harvester.Controls
{
    public class TxtExpander : RowExpander
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(TxtExpander),
            new UIPropertyMetadata(null));

        public TxtExpander()
        {
            InitializeComponent();
            
            var c =new TextBox();
            // Settings
            c.AcceptsReturn = true;
            c.TextWrapping = TextWrapping.Wrap;
            // *** Bind the target property ***
            Binding b = new Binding();
            b.Source = this;
            b.Path = new PropertyPath("Text");
            // The default trigger for TextBox.Text is LostFocus, so this pushes every keystroke
            // into Text instead.
            b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            // TextBox.Text binds two-way by default, so the box and Text stay in step both ways.
            BindingOperations.SetBinding(c, TextBox.TextProperty, b);
            // Set content
            this.Content = c;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}
