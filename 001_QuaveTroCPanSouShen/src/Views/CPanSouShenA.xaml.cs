/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content. All layout
 * and bindings live in the markup.
 */
using QuaveTro.CPanSouShen.WorkControl;
using Prism.Events;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace QuaveTro.CPanSouShen.Views
{
    /// <summary>
    /// CPanSouShenA.xaml 的交互逻辑
    /// </summary>
    public partial class CPanSouShenA : UserControl
    {


        public CPanSouShenA()
        {
            InitializeComponent();
        }
    }
}
