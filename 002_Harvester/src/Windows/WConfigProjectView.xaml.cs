using System.Windows;
using System.Windows.Controls;

namespace Harvester.Windows
{
    /// <summary>
    /// The project window, the view of WConfigProjectViewModel: what a page must match, and the
    /// start list with how links are followed. Ok and Cancel set IsCancelled and close the dialog.
    /// </summary>
    public partial class WConfigProjectView : Window
    {
        public WConfigProjectView()
        {
            InitializeComponent();
        }

        private WConfigProjectViewModel Model
        {
            get { return (WConfigProjectViewModel)DataContext; }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Model.IsCancelled = false;
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Model.IsCancelled = true;
            DialogResult = false;
        }

        /// <summary>
        /// The start list is read again, since the import adds to it.
        /// </summary>
        private void ImportUrls_Click(object sender, RoutedEventArgs e)
        {
            Model.UrlImport.ImportUrls();
            UrlTxtBase.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
        }
    }
}
