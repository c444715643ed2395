/*
 * Code-behind of the page shown while a scan runs; it only loads its XAML markup.
 */
using QuaveTro.Infrastructure;
using System.Windows;
using System.Windows.Controls;

namespace QuaveTro.BingDuChaSha.Views
{
    /// <summary>
    /// UPanVirusScaning.xaml 的交互逻辑
    /// </summary>
    public partial class UPanVirusScaning : UserControl
    {
        public UPanVirusScaning()
        {
            InitializeComponent();
        }

    }
}
