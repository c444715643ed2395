/*
 * Code-behind for the guide page; the constructor only loads its markup, and the page's behaviour
 * comes from its view model.
 */
using System.Windows.Controls;

namespace QuaveTro.DiskCleaner.Views
{
    /// <summary>
    /// DiskCleanerGuideView.xaml 的交互逻辑
    /// </summary>
    public partial class DiskCleanerGuideView : UserControl
    {
        public DiskCleanerGuideView()
        {
            InitializeComponent();
        }
    }
}
