/*
 * Code-behind for the YinSiXieYi view; it only loads its XAML and is registered for navigation.
 */
using System.Windows.Controls;

namespace QuaveTro.JiHuo2.Views
{
    /// <summary>
    /// YinSiXieYi.xaml 的交互逻辑
    /// </summary>
    public partial class YinSiXieYi : UserControl
    {
        public YinSiXieYi()
        {
            InitializeComponent();
        }
    }
}
