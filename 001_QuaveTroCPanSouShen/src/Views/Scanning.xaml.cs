/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace QuaveTro.CPanSouShen.Views
{
    /// <summary>
    /// Scanning.xaml 的交互逻辑
    /// </summary>
    public partial class Scanning : UserControl
    {
        public Scanning()
        {
            InitializeComponent();
        }
    }
}
