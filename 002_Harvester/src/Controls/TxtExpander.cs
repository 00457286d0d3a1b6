/*
 * A RowExpander whose content is a multi-line, wrapping TextBox. The box is bound to the Text
 * property, so typing updates Text and setting Text updates the box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Harvester.Controls
{
    public class TxtExpander : RowExpander
    {
        /// <summary>
        /// The default is null, so a new expander shows an empty box until Text is assigned.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(TxtExpander),
            new UIPropertyMetadata(null));

        public TxtExpander()
        {
            InitializeComponent();
            
            var textBox =new TextBox();
            // Settings
            textBox.AcceptsReturn = true;
            // Wrapping keeps long lines inside the expander's width instead of scrolling sideways.
            textBox.TextWrapping = TextWrapping.Wrap;
            // *** Bind the target property ***
            Binding binding = new Binding();
            binding.Source = this;
            binding.Path = new PropertyPath("Text");
            // TextBox.Text normally pushes edits only when focus is lost. PropertyChanged makes
            // every keystroke update Text at once.
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            // TextBox.Text binds two-way by default, so no Mode is set here.
            BindingOperations.SetBinding(textBox, TextBox.TextProperty, binding);
            // Set content
            this.Content = textBox;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}
