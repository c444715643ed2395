/*
 * Code-behind for a component control; the constructor only loads its markup and adds no logic.
 */
using System.Windows.Controls;

namespace QuaveTro.DiskCleaner.Views.Components
{
    /// <summary>
    /// DiskCapacityHeader.xaml 的交互逻辑
    /// </summary>
    public partial class DiskCapacityHeader : UserControl
    {
        public DiskCapacityHeader()
        {
            InitializeComponent();
        }
    }
}
