using WelriVan.Infrastructure.Utils;
using WelriVan.Infrastructure.Logging;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace WelriVan.Infrastructure.Services
{
    public class Exework
    {
        private const int GW_HWNDNEXT = 2;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_SHOWWINDOW = 0x0040;
        private const int SWP_NOACTIVATE = 0x0010;
        private const int SWP_ASYNCWINDOWPOS = 0x4000;
        private const int HWND_TOPMOST = -1;

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindow(IntPtr hWnd, uint wCmd);

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);

        public static void Openexe(string exepath)
        {
            try
            {
                // 锁屏前先禁止改配置，完全杜绝 UI 标定误改
                LockConfigManager.SetLocked(true);

                Process[] P = Process.GetProcesses();//获取正在运行的程序
                /* 打开LockScreen）*/
                foreach (Process process in P)
                {
                    if (process.ProcessName == "LockScreen")
                    {
                        return;
                    }
                }

                Process started = Process.Start(exepath);//打开外设控制软件
                started?.WaitForInputIdle();
                //禁止屏保始终在锁屏之上
                SetTopMost(GetProcessHandle("LockScreen"));
            }
            catch (Exception e)
            {
                AppLog.Error("Exework.Openexe 异常", e, "[Exework]");
            }
        }
        public static void CloseExe(string exename)
        {
            try
            {
                Process[] P = Process.GetProcesses();//获取正在运行的程序
                /* 关闭LockScreen）*/
                foreach (Process process in P)
                {
                    if (process.ProcessName == exename)
                    {
                        process.Kill();
                    }
                }
            }
            catch (Exception e)
            {
                AppLog.Error("Exework.Closeexe 异常", e, "[Exework]");
            }
        }

        public static void SetTopMost(IntPtr hWnd)
        {
            IntPtr hWndInsertAfter = GetWindow(hWnd, GW_HWNDNEXT);

            // 设置窗口位置
            SetWindowPos(hWnd, HWND_TOPMOST, 0, 0, 0, 0,
                 SWP_NOMOVE | SWP_NOSIZE | SWP_SHOWWINDOW | SWP_NOACTIVATE | SWP_ASYNCWINDOWPOS);
        }
        public static IntPtr GetProcessHandle(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            if (processes.Length == 0)
            {
                return IntPtr.Zero;
            }
            return processes[0].MainWindowHandle;
        }
    }

}
