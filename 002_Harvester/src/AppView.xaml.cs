using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Harvester
{
    /// <summary>
    /// The main window, the view of AppViewModel. Its buttons call the model from the handlers
    /// below; the window manager sets the model as DataContext.
    /// </summary>
    public partial class AppView : Window
    {
        public AppView()
        {
            InitializeComponent();
        }

        private AppViewModel Model
        {
            get { return (AppViewModel)DataContext; }
        }

        private void OpenNewWindow_Click(object sender, RoutedEventArgs e)
        {
            Model.OpenNewWindow();
        }

        private void OpenProject_Click(object sender, RoutedEventArgs e)
        {
            Model.ToolBar.OpenProject();
        }

        private void SaveProject_Click(object sender, RoutedEventArgs e)
        {
            Model.ToolBar.SaveProject();
        }

        private void SaveProjectAs_Click(object sender, RoutedEventArgs e)
        {
            Model.ToolBar.SaveProjectAs();
        }

        private void ProjectStart_Click(object sender, RoutedEventArgs e)
        {
            Model.ToolBar.ProjectStart();
        }

        private void ProjectStop_Click(object sender, RoutedEventArgs e)
        {
            Model.ToolBar.ProjectStop();
        }

        private void ProjectContinue_Click(object sender, RoutedEventArgs e)
        {
            Model.ToolBar.ProjectContinue();
        }

        /// <summary>
        /// The button's Tag holds the property name and the tab index, e.g. "ConfigCommon 2".
        /// </summary>
        private void OpenTabsWindow_Click(object sender, RoutedEventArgs e)
        {
            string[] tag = ((string)((Button)sender).Tag).Split(' ');
            Model.OpenTabsWindow(tag[0], Int32.Parse(tag[1]));
        }

        private void LangClick_Click(object sender, RoutedEventArgs e)
        {
            Model.LangClick((string)((Button)sender).Tag);
        }

        private void ProgressBar_MouseMove(object sender, MouseEventArgs e)
        {
            Model.ProgressBar_MouseMove(sender, e);
        }
    }

    /// <summary>
    /// The main window's row heights are stored as whole pixels; 0, never set, shows 150.
    /// </summary>
    public class HeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int height = (int)value;
            return new GridLength(height > 0 ? height : 150);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)((GridLength)value).Value;
        }
    }
}
