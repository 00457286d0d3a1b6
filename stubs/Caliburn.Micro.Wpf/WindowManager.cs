// Stands in for the WPF part of Caliburn.Micro (IWindowManager, WindowManager), which no package
// registry serves; the platform-neutral part comes from the Caliburn.Micro.Core package.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// Shows window models through their views.
    /// </summary>
    public interface IWindowManager
    {
        /// <summary>
        /// Shows the model's view as a modal dialog and returns the window's DialogResult.
        /// </summary>
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);

        /// <summary>
        /// Shows the model's view as a non-modal window, the application's main window when it has none yet.
        /// </summary>
        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    /// <summary>
    /// Finds a model's view by name in the model's assembly: "XViewModel" and "XModel" use "XView".
    /// A view that is not a Window is shown inside one. The view gets the model as DataContext and
    /// is attached to it (IViewAware), and closing the window asks an IGuardClose model first.
    /// </summary>
    public class WindowManager : IWindowManager
    {
        public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            Window window = CreateWindow(rootModel, context, settings);
            window.Owner = Application.Current == null ? null : Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w != window);
            return window.ShowDialog();
        }

        public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            Window window = CreateWindow(rootModel, context, settings);
            if (Application.Current != null && Application.Current.MainWindow == null)
            {
                Application.Current.MainWindow = window;
            }
            window.Show();
        }

        /// <summary>
        /// Makes the view, wraps it in a window when needed, binds and attaches it to the model.
        /// Settings name window properties to set.
        /// </summary>
        protected virtual Window CreateWindow(object rootModel, object context, IDictionary<string, object> settings)
        {
            Type modelType = rootModel.GetType();
            String name = modelType.FullName;
            String viewName = name.EndsWith("ViewModel") ? name.Substring(0, name.Length - "Model".Length)
                : name.EndsWith("Model") ? name.Substring(0, name.Length - "Model".Length) + "View" : name + "View";
            Type viewType = modelType.Assembly.GetType(viewName);
            if (viewType == null)
            {
                throw new InvalidOperationException("No view " + viewName + " for " + name);
            }
            FrameworkElement view = (FrameworkElement)Activator.CreateInstance(viewType);
            Window window = view as Window ?? new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
            view.DataContext = rootModel;
            window.DataContext = rootModel;
            if (rootModel is IHaveDisplayName && !BindingOperations.IsDataBound(window, Window.TitleProperty) && String.IsNullOrEmpty(window.Title))
            {
                window.SetBinding(Window.TitleProperty, "DisplayName");
            }
            if (settings != null)
            {
                foreach (KeyValuePair<string, object> setting in settings)
                {
                    typeof(Window).GetProperty(setting.Key).SetValue(window, setting.Value);
                }
            }
            IGuardClose guard = rootModel as IGuardClose;
            bool closeApproved = false;
            window.Closing += async (sender, e) =>
            {
                if (guard == null || closeApproved)
                {
                    return;
                }
                // An answer that is ready decides at once; otherwise the close is retried after it.
                Task<bool> canClose = guard.CanCloseAsync(CancellationToken.None);
                if (canClose.IsCompleted)
                {
                    e.Cancel = !canClose.Result;
                    return;
                }
                e.Cancel = true;
                if (await canClose)
                {
                    closeApproved = true;
                    window.Close();
                }
            };
            IViewAware viewAware = rootModel as IViewAware;
            if (viewAware != null)
            {
                viewAware.AttachView(view, context);
            }
            return window;
        }
    }
}

namespace Caliburn.Micro
{
    /// <summary>
    /// Runs Execute's UI work, property notices and BindableCollection changes on the application's
    /// dispatcher, so the core's threads can raise them.
    /// </summary>
    public class XamlPlatformProvider : DefaultPlatformProvider
    {
        private readonly System.Windows.Threading.Dispatcher _dispatcher = Application.Current.Dispatcher;

        public override void OnUIThread(Action action)
        {
            if (_dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                _dispatcher.Invoke(action);
            }
        }

        public override void BeginOnUIThread(Action action)
        {
            _dispatcher.BeginInvoke(action);
        }

        public override Task OnUIThreadAsync(Func<Task> action)
        {
            return _dispatcher.InvokeAsync(action).Task.Unwrap();
        }
    }
}
