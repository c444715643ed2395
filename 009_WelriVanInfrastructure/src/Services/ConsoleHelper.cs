/*
 * Hides or shows a console window through user32. Both methods look up a window of class
 * ConsoleWindowClass with a matching title, defaulting to this process's Console.Title, and do
 * nothing when none is found.
 */
using System;
using System.Runtime.InteropServices;

namespace WelriVan.Infrastructure.Services
{
    public class ConsoleHelper
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool ShowWindow(IntPtr hWnd, uint nCmdShow);
        public static void hideConsole(string ConsoleTitle = "")
        {
            ConsoleTitle = string.IsNullOrEmpty(ConsoleTitle) ? Console.Title : ConsoleTitle;
            IntPtr handle = FindWindow("ConsoleWindowClass", ConsoleTitle);
            if (handle != IntPtr.Zero)
            {
                // 0 is SW_HIDE; showConsole passes 1, SW_SHOWNORMAL.
                ShowWindow(handle, 0);
            }
        }
        public static void showConsole(string ConsoleTitle = "")
        {
            ConsoleTitle = string.IsNullOrEmpty(ConsoleTitle) ? Console.Title : ConsoleTitle;
            IntPtr handle = FindWindow("ConsoleWindowClass", ConsoleTitle);
            if (handle != IntPtr.Zero)
            {
                ShowWindow(handle, 1);
            }
        }
    }
}
