/*
 * The code-behind only loads the XAML layout and holds no logic of its own.
 */
using System.Windows.Controls;

namespace QuaveTro.DeepFreeze.Views
{
    public partial class DeepFreezeMainView : UserControl
    {
        public DeepFreezeMainView()
        {
            InitializeComponent();
        }
    }
}
