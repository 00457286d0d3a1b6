/*
 * Code-behind for a user control that only loads its XAML and adds no properties or logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Harvester.Controls
{
    /// <summary>
    /// Логика взаимодействия для ProgressControl.xaml
    /// </summary>
    public partial class ProgressControl : UserControl
    {
        public ProgressControl()
        {
            InitializeComponent();
        }
    }
}
