using System;
using System.Windows;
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

        /// <summary>
        /// RegionsResult is a copy of the regions, so the list is read again after a change.
        /// </summary>
        private void RegionAdd_Click(object sender, EventArgs e)
        {
            Model.Regions.RegionAdd();
            RegionsResult.GetBindingExpression(ItemsProgress.ItemsProperty).UpdateTarget();
        }

        /// <summary>
        /// ItemsController deletes until nothing is selected, so each handler drops its item from
        /// the selection.
        /// </summary>
        private void RegionDelete_Click(object sender, EventArgs e)
        {
            ItemsController.EventDeleteItem item = (ItemsController.EventDeleteItem)e;
            Model.Regions.RegionDelete(item);
            RegionsResult.SelectedItems.Remove(item.Item);
            RegionsResult.GetBindingExpression(ItemsProgress.ItemsProperty).UpdateTarget();
        }

        private void CategoryAdd_Click(object sender, EventArgs e)
        {
            Model.Categories.CategoryAdd();
        }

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
