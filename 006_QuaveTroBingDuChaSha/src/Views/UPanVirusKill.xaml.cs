/*
 * Code-behind of the drive-scan start page; it only loads its markup.
 */
using System.Windows.Controls;

namespace QuaveTro.BingDuChaSha.Views;
/// <summary>
/// UPanVirusKill.xaml 的交互逻辑
/// </summary>
public partial class UPanVirusKill : UserControl
{
    public UPanVirusKill()
    {
        InitializeComponent();
    }
}
