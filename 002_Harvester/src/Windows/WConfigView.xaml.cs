using System;
using System.Windows;
using System.Windows.Controls;
using Harvester.Controls;

namespace Harvester.Windows
{
    /// <summary>
    /// The settings window, the view of WConfigViewModel: masks, regions, categories and batch
    /// learning. The buttons call the tab's model from the handlers below; Ok and Cancel set
    /// IsCancelled and close the dialog.
    /// </summary>
    public partial class WConfigView : Window
    {
        public WConfigView()
        {
            InitializeComponent();
        }

        private WConfigViewModel Model
        {
            get { return (WConfigViewModel)DataContext; }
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

        private void MaskAdd_Click(object sender, RoutedEventArgs e)
        {
            Model.Masks.MaskAdd();
        }

        private void MaskDelete_Click(object sender, RoutedEventArgs e)
        {
            Model.Masks.MaskDelete();
        }

        private void RegionAdd_Click(object sender, RoutedEventArgs e)
        {
            Model.Regions.RegionAdd();
        }

        private void RegionDelete_Click(object sender, RoutedEventArgs e)
        {
            if (Utils.AskAreYouSure("Delete"))
            {
                Model.Regions.RegionDelete(new ItemsController.EventDeleteItem(Model.Regions.SelectedRegion));
            }
        }

        private void CategoryAdd_Click(object sender, EventArgs e)
        {
            Model.Categories.CategoryAdd();
        }

        /// <summary>
        /// ItemsController deletes until nothing is selected, so the handler drops its item from
        /// the selection.
        /// </summary>
        private void CategoryDelete_Click(object sender, EventArgs e)
        {
            ItemsController.EventDeleteItem item = (ItemsController.EventDeleteItem)e;
            Model.Categories.CategoryDelete(item);
            CategoriesList.SelectedItems.Remove(item.Item);
        }

        private void WordAdd_Click(object sender, RoutedEventArgs e)
        {
            Model.Categories.WordAdd();
        }

        private void CategoryDeleteWords_Click(object sender, RoutedEventArgs e)
        {
            Model.Categories.CategoryDeleteWords();
        }

        private void CategoryExclude_Click(object sender, RoutedEventArgs e)
        {
            Model.Categories.CategoryExclude();
        }

        private void CommonDeleteWords_Click(object sender, RoutedEventArgs e)
        {
            Model.Categories.CommonDeleteWords();
        }

        private void CommonExclude_Click(object sender, RoutedEventArgs e)
        {
            Model.Categories.CommonExclude();
        }

        /// <summary>
        /// A switch of the categories' own tabs lets the model rebuild the loaded text's words;
        /// the lists inside raise the same event, which is left alone.
        /// </summary>
        private void CategoryTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource == sender && DataContext != null)
            {
                Model.Categories.SelectedTab = CategoryTabs.SelectedIndex;
            }
        }

        private void DataLoad_Click(object sender, RoutedEventArgs e)
        {
            Model.Categories.DataLoad();
        }

        private void CategoryTeach_Click(object sender, RoutedEventArgs e)
        {
            Model.Categories.CategoryTeach();
        }

        private void DataAnalyze_Click(object sender, RoutedEventArgs e)
        {
            Model.Categories.DataAnalyze();
        }

        private void StartProcessing_Click(object sender, RoutedEventArgs e)
        {
            Model.Categories.CategoriesBatch.StartProcessing();
        }

        private void StopProcessing_Click(object sender, RoutedEventArgs e)
        {
            Model.Categories.CategoriesBatch.StopProcessing();
        }

        private void StartPostProcessing_Click(object sender, RoutedEventArgs e)
        {
            Model.Categories.CategoriesBatch.StartPostProcessing();
        }
    }
}
