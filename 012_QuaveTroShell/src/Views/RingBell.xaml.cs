/*
 * Sizes the bell window from values returned by mouseFindWindows and connects its close button to
 * the view model's RingBellClose command. Only real mouse left clicks trigger it, and the handler
 * is removed when the window closes. Setup failures are logged rather than thrown.
 */
using QuaveTro.Infrastructure.Services;
using LogerHelper = WelriVan.Infrastructure.Services.LogerHelper;
using QuaveTro.Shell.ViewModels;
using QuaveTro.TanChuangLanJie.WorkControl;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuaveTro.Shell.Views
{
    /// <summary>
    /// RingBell.xaml 的交互逻辑
    /// </summary>
    public partial class RingBell : Window
    {
        private MouseButtonEventHandler _mouseHandler;

        public RingBell()
        {
            try
            {
                InitializeComponent();
                double graphics = mouseFindWindows.getGraphics();
                double height = mouseFindWindows.getHeight();
                double width = mouseFindWindows.getWidth();
                // Scales a 400 × 236 base size by width/graphics and height/graphics, then rounds.
                // For example, if getGraphics and getWidth both return 1920, the width stays 400.
                this.Width = Math.Round(400 / graphics * width);
                this.Height = Math.Round(236 / graphics * height);
                // The handler is only registered if DataContext is already a RingBellViewModel at
                // this point; otherwise the button gets no mouse handler.
                if (this.DataContext is RingBellViewModel vm)
                {
                        RegisterMouseOnlyClick(closeBtn, vm.RingBellClose.Execute);
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("打铃ui" + ex);
            }

        }
        #region 仅鼠标点击
        private void RegisterMouseOnlyClick(Button btn, Action onClick)
        {
            // Ignores mouse events that come from a stylus. handledEventsToo lets the handler run
            // even though Button marks the event handled.
            _mouseHandler = (s, e) =>
            {
                if (e.StylusDevice == null)
                {
                    onClick?.Invoke();
                }
            };
            btn.AddHandler(Button.MouseLeftButtonUpEvent, _mouseHandler, handledEventsToo: true);
        }

        public void CleanupMouseOnlyClick(Button btn)
        {
            if (_mouseHandler != null)
            {
                btn.RemoveHandler(Button.MouseLeftButtonUpEvent, _mouseHandler);
                _mouseHandler = null;
            }
        }
        #endregion
        /// <summary>
        /// Uses the same DataContext check as the registration, so cleanup runs only when a handler
        /// was added.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            // 监听窗口关闭事件（用于资源释放）
            if (this.DataContext is RingBellViewModel vm)
            {
                CleanupMouseOnlyClick(closeBtn);
            }
        }
    }
}
