/*
 * The code-behind only loads the XAML layout and holds no logic.
 */
using System.Windows.Controls;

namespace QuaveTro.DeepFreeze.Views
{
    public partial class DiskManagerView : UserControl
    {
        public DiskManagerView()
        {
            InitializeComponent();
        }
    }
}
