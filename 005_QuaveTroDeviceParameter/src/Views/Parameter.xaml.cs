/*
 * Code-behind for the parameter view; marking touch boundary feedback as handled stops the window
 * from bouncing when scrolling reaches an end.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace QuaveTro.DeviceParameter.Views
{
    public partial class Parameter : UserControl
    {
        public Parameter()
        {
            InitializeComponent();
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }
    }
}
