/*
 * Code-behind for the result page; the constructor only loads its markup and adds no logic of its
 * own.
 */
using System.Windows.Controls;

namespace QuaveTro.DiskCleaner.Views
{
    /// <summary>
    /// DiskCleanerResultView.xaml 的交互逻辑
    /// </summary>
    public partial class DiskCleanerResultView : UserControl
    {
        public DiskCleanerResultView()
        {
            InitializeComponent();
        }
    }
}
