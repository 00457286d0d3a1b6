// Part of the Metro.Dialogs stand-in: the model and view of its dialogs.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Metro.Dialogs
{
    /// <summary>
    /// What a dialog shows (caption, message, icon, optional text box, buttons) and what the user
    /// chose.
    /// </summary>
    public class DialogModel
    {
        public DialogModel(string caption, string message, MessageBoxIconType icon, bool hasValue, IEnumerable<MessageBoxButton<object>> choices)
        {
            Caption = caption;
            Message = message;
            Icon = icon;
            HasValue = hasValue;
            Choices = choices.ToList();
        }

        public string Caption { get; private set; }

        public string Message { get; private set; }

        public MessageBoxIconType Icon { get; private set; }

        public bool HasValue { get; private set; }

        public List<MessageBoxButton<object>> Choices { get; private set; }

        /// <summary>
        /// The text typed, when HasValue.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// The button pressed; null while none is.
        /// </summary>
        public MessageBoxButton<object> Chosen { get; set; }
    }

    /// <summary>
    /// The window of a DialogModel, built when the model arrives as DataContext.
    /// </summary>
    public class DialogView : Window
    {
        private static readonly Dictionary<MessageBoxIconType, string> Symbols = new Dictionary<MessageBoxIconType, string> {
            { MessageBoxIconType.None, "" }, { MessageBoxIconType.Information, "i" }, { MessageBoxIconType.Question, "?" },
            { MessageBoxIconType.Warning, "!" }, { MessageBoxIconType.Error, "x" } };

        public DialogView()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            DataContextChanged += (sender, e) => Build((DialogModel)e.NewValue);
        }

        private void Build(DialogModel model)
        {
            Title = model.Caption;
            StackPanel text = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
            text.Children.Add(new TextBlock { Text = Symbols[model.Icon], FontSize = 24, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 12, 0) });
            text.Children.Add(new TextBlock { Text = model.Message, TextWrapping = TextWrapping.Wrap, MaxWidth = 420, VerticalAlignment = VerticalAlignment.Center });
            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(text);
            if (model.HasValue)
            {
                TextBox box = new TextBox { MinWidth = 260, Margin = new Thickness(0, 0, 0, 8) };
                box.SetBinding(TextBox.TextProperty, new Binding("Value") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                panel.Children.Add(box);
                Loaded += (sender, e) => box.Focus();
            }
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (MessageBoxButton<object> choice in model.Choices)
            {
                Button button = new Button { Content = choice.Text, IsDefault = choice.IsDefault, IsCancel = choice.IsCancel, MinWidth = 75, Margin = new Thickness(4, 0, 0, 0) };
                button.Click += (sender, e) =>
                {
                    model.Chosen = choice;
                    // A cancel button closes a modal window by itself.
                    if (!choice.IsCancel)
                    {
                        Close();
                    }
                };
                buttons.Children.Add(button);
            }
            panel.Children.Add(buttons);
            Content = panel;
        }
    }
}
