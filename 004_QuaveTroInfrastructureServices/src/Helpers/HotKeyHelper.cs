using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using WelriVan.Infrastructure.Services;

namespace QuaveTro.Infrastructure.Helpers
{
    /// <summary>
    /// 窗口上的全局热键：RegisterHotKey 注册，窗口过程收到 WM_HOTKEY 时调用回调；窗口销毁时系统注销
    /// </summary>
    public class HotKeyHelper
    {
        private const int WM_HOTKEY = 0x0312;
        private static int _nextId = 0x7000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        private int _id;
        private Action _onPressed;

        /// <summary>
        /// modifiers：1 Alt，2 Ctrl，4 Shift，8 Win（可相加）；热键已被占用时记日志并返回 false
        /// </summary>
        public bool Register(Window owner, uint modifiers, uint virtualKey, Action onPressed)
        {
            IntPtr hWnd = new WindowInteropHelper(owner).EnsureHandle();
            _id = System.Threading.Interlocked.Increment(ref _nextId);
            if (!RegisterHotKey(hWnd, _id, modifiers, virtualKey))
            {
                LogerHelper.Warn($"热键注册失败（修饰键 {modifiers}，虚拟键 {virtualKey}），可能已被其他程序占用，错误码 {Marshal.GetLastWin32Error()}");
                return false;
            }
            _onPressed = onPressed;
            HwndSource.FromHwnd(hWnd).AddHook(WndProc);
            return true;
        }

        private IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_HOTKEY && wParam.ToInt32() == _id)
            {
                handled = true;
                _onPressed?.Invoke();
            }
            return IntPtr.Zero;
        }
    }
}
