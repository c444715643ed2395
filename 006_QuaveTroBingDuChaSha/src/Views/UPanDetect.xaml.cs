/*
 * Code-behind of the UPanDetect dialog view; it only loads its markup.
 */
using QuaveTro.BingDuChaSha.Styles;
using System.Windows.Controls;

namespace QuaveTro.BingDuChaSha.Views;
/// <summary>
/// UPanDetect.xaml 的交互逻辑
/// </summary>
public partial class UPanDetect : UserControl
{
    public UPanDetect()
    {
        InitializeComponent();
    }
}
