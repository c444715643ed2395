/*
 * Installs a desktop-wide low-level keyboard hook through user32 that swallows a fixed set of key
 * codes and passes every other keystroke to the next hook in the chain. Hook_Start installs it and
 * Hook_Clear removes it. The hook handle is kept in a static field shared by all instances, so
 * calling Hook_Start while a hook is active does nothing, and the static callback reads that same
 * handle.
 */
using System;
using System.Runtime.InteropServices;

namespace LockScreen
{
    public class Hook
    {
        /// <summary>
        /// Win32 hook type id for low-level keyboard hooks.
        /// </summary>
        public const int WH_KEYBOARD_LL = 13;

        /// <summary>
        /// Handle returned by SetWindowsHookEx, where zero means no hook is installed; it is static
        /// so the static KeyBoardHookProc can pass it to CallNextHookEx.
        /// </summary>
        static int hHook = 0;
        /// <summary>
        /// Keeps the delegate handed to native code reachable, so the garbage collector does not
        /// free it while the hook is installed.
        /// </summary>
        HookProc KeyBoardHookProcedure;

        public delegate int HookProc(int nCode, int wParam, IntPtr lParam);

        /// <summary>
        /// Mirrors the record that lParam points to in the low-level keyboard callback; only vkCode
        /// is read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class KeyBoardHookStruct
        {
            public int vkCode;
            public int scanCode;
            public int flags;
            public int time;
            public int dwExtraInfo;
        }

        [DllImport("user32.dll")]
        public static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnhookWindowsHookEx(int idHook);

        [DllImport("user32.dll")]
        public static extern int CallNextHookEx(int idHook, int nCode, int wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        public static extern int GetCurrentThreadId();

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetModuleHandle(string name);

        /// <summary>
        /// 开启钩子
        /// </summary>
        public void Hook_Start()
        {
            if (hHook == 0)
            {
                KeyBoardHookProcedure = new HookProc(KeyBoardHookProc);
                // Thread id 0 makes the hook global, and the module handle comes from the
                // process's main module.
                hHook = SetWindowsHookEx(
                    WH_KEYBOARD_LL,
                    KeyBoardHookProcedure,
                    GetModuleHandle(System.Diagnostics.Process.GetCurrentProcess().MainModule.ModuleName),
                    0
                );

                // On failure the handle is still zero, so Hook_Clear makes no native call before
                // the exception is raised.
                if (hHook == 0)
                {
                    Hook_Clear();
                    throw new Exception();
                }
            }
        }

        /// <summary>
        /// 关闭钩子
        /// </summary>
        public void Hook_Clear()
        {
            bool ret = true;
            // The handle is reset to zero even when unhooking fails, so the next Hook_Start
            // installs a new hook.
            if (hHook != 0)
            {
                ret = UnhookWindowsHookEx(hHook);
                hHook = 0;
            }
            if (!ret)
            {
                throw new Exception("UnhookWindowsHookEx failed.");
            }
        }

        public static int KeyBoardHookProc(int nCode, int wParam, IntPtr lParam)
        {
            // A negative nCode means the message must not be processed and goes straight to the
            // next hook.
            if (nCode >= 0)
            {
                KeyBoardHookStruct objKeyInfo = (KeyBoardHookStruct)Marshal.PtrToStructure(lParam, typeof(KeyBoardHookStruct));

                // Returning 1 keeps a listed key from reaching other hooks and applications;
                // wParam is not checked, so both key-down and key-up events are blocked.
                switch (objKeyInfo.vkCode)
                {
                    case 9:     // Tab
                    case 10:
                    case 17:    // Ctrl
                    case 18:    // Alt (左右)
                    case 27:    // Esc
                    case 46:    // Delete
                    case 91:    // Left Win
                    case 92:    // Right Win
                    case 93:    // Apps/Option Key
                    case 110:   // 小键盘 Del
                    case 115:   // F4 (Alt+F4 拦截)
                    case 162:   // 左 Ctrl
                    case 164:   // 左 Alt
                    case 241:   // 特殊键
                        // 拦截这些系统功能键
                        return 1;
                }

                // 注意：这里保留了所有字母(A-Z: 65-90) 和 数字(0-9: 48-57) 的输入能力
            }

            // Keys not in the list continue down the hook chain unchanged.
            return CallNextHookEx(hHook, nCode, wParam, lParam);
        }

    }
}
