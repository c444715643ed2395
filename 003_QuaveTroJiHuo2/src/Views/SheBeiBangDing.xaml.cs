/*
 * Code-behind for the SheBeiBangDing view; it only loads its XAML and is registered for
 * navigation.
 */
using System.Windows.Controls;

namespace QuaveTro.JiHuo2.Views
{
    /// <summary>
    /// SheBeiBangDing.xaml 的交互逻辑
    /// </summary>
    public partial class SheBeiBangDing : UserControl
    {
        public SheBeiBangDing()
        {
            InitializeComponent();
        }
    }
}
