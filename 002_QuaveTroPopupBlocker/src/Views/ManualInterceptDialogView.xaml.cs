/*
 * Code-behind for the manual intercept dialog content. Its header lets the user drag the
 * borderless host window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuaveTro.PopupBlocker.Views
{
    /// <summary>
    /// 手动拦截弹窗视图
    /// </summary>
    public partial class ManualInterceptDialogView : UserControl
    {
        public ManualInterceptDialogView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 支持主弹窗窗体无边框整体拖拽
        /// </summary>
        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is down. With no host window, the press
            // is ignored.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                Window win = Window.GetWindow(this);
                win?.DragMove();
            }
        }
    }
}
