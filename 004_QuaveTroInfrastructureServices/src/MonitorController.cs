/*
 * Turns the display off or back on by sending a WM_SYSCOMMAND monitor-power message through
 * user32's SendMessage; the two methods differ only in the lParam value they pass.
 */
using System;
using System.Runtime.InteropServices;

namespace QuaveTro.Infrastructure.Services
{
    public class MonitorController
    {
        // 发送消息常量
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MONITORPOWER = 0xF170;

        // 显示器状态
        private const int MONITOR_OFF = 2;
        private const int MONITOR_ON = -1;

        /// <summary>
        /// All four arguments are pointer-sized, so each int constant is cast to IntPtr at the
        /// call.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        public static void TurnOff()
        {
            SendMessage((IntPtr)0xFFFF, WM_SYSCOMMAND, (IntPtr)SC_MONITORPOWER, (IntPtr)MONITOR_OFF);
        }
        public static void TurnOn()
        {
            SendMessage((IntPtr)0xFFFF, WM_SYSCOMMAND, (IntPtr)SC_MONITORPOWER, (IntPtr)MONITOR_ON);
        }   
    }
}
