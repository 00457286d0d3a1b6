// Stands in for Metro.Dialogs (WindowsDialogs, MessageBoxIconType, MessageBoxButton<T>), which no
// package registry serves: plain WPF dialogs shown through the Caliburn.Micro window manager.
using System.Linq;
using Caliburn.Micro;

namespace Metro.Dialogs
{
    /// <summary>
    /// The symbol a message box shows beside its text.
    /// </summary>
    public enum MessageBoxIconType
    {
        None,
        Information,
        Question,
        Warning,
        Error
    }

    /// <summary>
    /// A message box button: its text, the result it answers with, and whether Enter (default)
    /// or Esc and the window's close box (cancel) choose it.
    /// </summary>
    public class MessageBoxButton<T>
    {
        public MessageBoxButton(string text, T result, bool isDefault, bool isCancel)
        {
            Text = text;
            Result = result;
            IsDefault = isDefault;
            IsCancel = isCancel;
        }

        public string Text { get; private set; }

        public T Result { get; private set; }

        public bool IsDefault { get; private set; }

        public bool IsCancel { get; private set; }
    }

    /// <summary>
    /// Modal dialogs that answer with what the user chose.
    /// </summary>
    public class WindowsDialogs
    {
        private readonly IWindowManager _windowManager;

        public WindowsDialogs(IWindowManager windowManager)
        {
            _windowManager = windowManager;
        }

        /// <summary>
        /// Returns the result of the button pressed; closing the window counts as the cancel
        /// button, or default(T) when there is none.
        /// </summary>
        public T ShowMessageBox<T>(string caption, string message, MessageBoxIconType icon, params MessageBoxButton<T>[] buttons)
        {
            DialogModel model = new DialogModel(caption, message, icon, false,
                buttons.Select(b => new MessageBoxButton<object>(b.Text, b.Result, b.IsDefault, b.IsCancel)));
            _windowManager.ShowDialog(model, null, null);
            MessageBoxButton<object> chosen = model.Chosen ?? model.Choices.FirstOrDefault(c => c.IsCancel);
            return chosen == null ? default(T) : (T)chosen.Result;
        }

        /// <summary>
        /// Asks for a text. Returns true for Ok, false for Cancel and null when the window is
        /// closed; value is the text typed.
        /// </summary>
        public bool? AskUserValue(string caption, string label, out string value, string okText, string cancelText)
        {
            DialogModel model = new DialogModel(caption, label, MessageBoxIconType.Question, true, new[] {
                new MessageBoxButton<object>(okText, true, true, false), new MessageBoxButton<object>(cancelText, false, false, true) });
            _windowManager.ShowDialog(model, null, null);
            // The box's text, which is empty until something is typed.
            value = model.Value ?? "";
            return model.Chosen == null ? null : (bool?)model.Chosen.Result;
        }
    }
}
