/*
 * Code-behind for the YongHuXieYi view; it only loads its XAML and is registered for navigation.
 */
using System.Windows.Controls;

namespace QuaveTro.JiHuo2.Views
{
    /// <summary>
    /// YongHuXieYi.xaml 的交互逻辑
    /// </summary>
    public partial class YongHuXieYi : UserControl
    {
        public YongHuXieYi()
        {
            InitializeComponent();
        }
    }
}
