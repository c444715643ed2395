using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using QuaveTro.PopupBlocker.Core;
using QuaveTro.PopupBlocker.Domain.Interfaces;
using QuaveTro.PopupBlocker.Domain.Models;
using QuaveTro.PopupBlocker.Views;

namespace QuaveTro.PopupBlocker.Services
{
    /// <summary>
    /// Point-and-click window picker. A low-level mouse hook (on the UI thread that starts it) follows the
    /// pointer: the top-level window under it that the scanner lists is framed by a PickHighlightWindow.
    /// A left click picks that window, a right click (or a click on no such window) cancels; the clicks are
    /// swallowed so the window pointed at never gets them. The callbacks run on the UI thread after the hook.
    /// </summary>
    public class SmartCaptureService : ISmartCaptureService
    {
        private readonly IWindowScanner _scanner;
        private NativeMethods.LowLevelMouseProc _proc;
        private IntPtr _hook;
        private Dispatcher _dispatcher;
        private PickHighlightWindow _highlight;
        private Action<WindowInfo> _onCaptured;
        private Action _onCancelled;
        private IntPtr _hoverRoot;
        private WindowInfo _hovered;

        public SmartCaptureService(IWindowScanner scanner) => _scanner = scanner;

        public bool IsCapturing => _hook != IntPtr.Zero;

        public void StartCapture(Action<WindowInfo> onCaptured, Action onCancelled)
        {
            if (IsCapturing) return;
            _onCaptured = onCaptured;
            _onCancelled = onCancelled;
            _dispatcher = Dispatcher.CurrentDispatcher;
            _highlight = new PickHighlightWindow();
            _hoverRoot = IntPtr.Zero;
            _hovered = null;
            _proc = HookProc;
            _hook = NativeMethods.SetWindowsHookEx(NativeMethods.WH_MOUSE_LL, _proc, NativeMethods.GetModuleHandle(null), 0);
            if (_hook == IntPtr.Zero) Finish(null);
        }

        private IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                int message = wParam.ToInt32();
                var point = Marshal.PtrToStructure<NativeMethods.MSLLHOOKSTRUCT>(lParam).pt;
                if (message == NativeMethods.WM_MOUSEMOVE)
                {
                    var root = NativeMethods.GetAncestor(NativeMethods.WindowFromPoint(point), NativeMethods.GA_ROOT);
                    if (root != _hoverRoot) { _hoverRoot = root; _dispatcher.BeginInvoke(new Action(() => Hover(root))); }
                }
                else if (message == NativeMethods.WM_LBUTTONDOWN || message == NativeMethods.WM_RBUTTONDOWN) return new IntPtr(1);
                else if (message == NativeMethods.WM_LBUTTONUP || message == NativeMethods.WM_RBUTTONUP)
                {
                    var picked = message == NativeMethods.WM_LBUTTONUP ? _hovered : null;
                    _dispatcher.BeginInvoke(new Action(() => Finish(picked)));
                    return new IntPtr(1);
                }
            }
            return NativeMethods.CallNextHookEx(_hook, nCode, wParam, lParam);
        }

        private void Hover(IntPtr root)
        {
            if (!IsCapturing || root != _hoverRoot) return;
            _hovered = _scanner.GetAllValidWindows().FirstOrDefault(w => w.Hwnd == root);
            if (_hovered == null || !NativeMethods.GetWindowRect(root, out var rect)) { _highlight.HideHighlight(); return; }
            _highlight.Show();
            _highlight.SetHighlightRect(rect.Left, rect.Top, rect.Right, rect.Bottom);
        }

        private void Finish(WindowInfo picked)
        {
            if (_highlight == null) return;
            if (_hook != IntPtr.Zero) NativeMethods.UnhookWindowsHookEx(_hook);
            _hook = IntPtr.Zero;
            _highlight?.Close();
            _highlight = null;
            if (picked != null) _onCaptured?.Invoke(picked); else _onCancelled?.Invoke();
        }
    }
}
