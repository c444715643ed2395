using System.Windows.Controls;
namespace QuaveTro.PopupBlocker.Views
{
    public partial class PopupBlockerMainView : UserControl { public PopupBlockerMainView() { InitializeComponent(); } }
}
