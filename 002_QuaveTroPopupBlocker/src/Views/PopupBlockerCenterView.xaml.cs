/*
 * Code-behind for the popup blocker centre view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace QuaveTro.PopupBlocker.Views
{
    /// <summary>
    /// 弹窗拦截中心视图 - 后台代码
    /// </summary>
    public partial class PopupBlockerCenterView : UserControl
    {
        public PopupBlockerCenterView()
        {
            InitializeComponent();
        }
    }
}
