/*
 * Code-behind for the UserName view; it only loads its XAML and may be shown in ContentRegion.
 */
using System.Windows.Controls;

namespace QuaveTro.JiHuo2.Views
{
    /// <summary>
    /// UserName.xaml 的交互逻辑
    /// </summary>
    public partial class UserName : UserControl
    {
        public UserName()
        {
            InitializeComponent();
        }
    }
}
