/*
 * Click-through, non-activating topmost overlay that callers place over a screen rectangle with
 * SetHighlightRect and hide with HideHighlight.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using QuaveTro.PopupBlocker.Core;

namespace QuaveTro.PopupBlocker.Views
{
    public partial class PickHighlightWindow : Window
    {
        public PickHighlightWindow()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var hwnd = new WindowInteropHelper(this).Handle;
            // The extra styles are ORed into the existing ones once the handle exists. Mouse input
            // then passes to the windows beneath, and showing the overlay does not take focus.
            var extendedStyle = NativeMethods.GetWindowLongPtr(hwnd, NativeMethods.GWL_EXSTYLE);

            // 赋予分层、鼠标穿透、置顶、防抢焦点
            extendedStyle = new IntPtr(extendedStyle.ToInt64() |
                                      NativeMethods.WS_EX_LAYERED |
                                      NativeMethods.WS_EX_TRANSPARENT |
                                      NativeMethods.WS_EX_TOPMOST |
                                      NativeMethods.WS_EX_NOACTIVATE);

            NativeMethods.SetWindowLongPtr(hwnd, NativeMethods.GWL_EXSTYLE, extendedStyle);
        }

        public void SetHighlightRect(int left, int top, int right, int bottom)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            // Coordinates go to SetWindowPos unchanged, as screen pixels. Size is clamped to at
            // least 1, so left 80 and right 50 give width 1.
            var width = Math.Max(1, right - left);
            var height = Math.Max(1, bottom - top);

            NativeMethods.SetWindowPos(hwnd, NativeMethods.HWND_TOPMOST, left, top, width, height,
                NativeMethods.SWP_NOACTIVATE | NativeMethods.SWP_SHOWWINDOW);
        }

        public void HideHighlight()
        {
            Hide();
        }
    }
}
