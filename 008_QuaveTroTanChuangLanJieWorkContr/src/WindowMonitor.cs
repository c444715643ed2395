using System;
using System.Runtime.InteropServices;
using System.Text;

namespace QuaveTro.TanChuangLanJie.WorkControl
{
	/// <summary>
	/// Installs a shell hook on construction and removes it in Dispose. New windows are only
	/// written to the console.
	/// </summary>
	public class WindowMonitor
	{
		private delegate IntPtr ShellProc(int nCode, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		private static extern IntPtr SetWindowsHookEx(int idHook, ShellProc lpfn, IntPtr hInstance, uint threadId);

		[DllImport("user32.dll")]
		private static extern bool UnhookWindowsHookEx(IntPtr hhk);

		[DllImport("user32.dll")]
		private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		private static extern int GetWindowText(
			IntPtr hWnd,
			StringBuilder text, int count);

		private const int WH_SHELL = 10; // 监听Shell消息
		private const int HSHELL_WINDOWCREATED = 1; // 当有新窗口创建时

		private IntPtr _hook;

		public WindowMonitor()
		{
			_hook = SetWindowsHookEx(WH_SHELL, ShellProcedure, IntPtr.Zero, 0);
		}

		public void Dispose()
		{
			UnhookWindowsHookEx(_hook);
		}

		/// <summary>
		/// When nCode is HSHELL_WINDOWCREATED, wParam is the new window's handle. Every call is
		/// passed on to the next hook.
		/// </summary>
		private IntPtr ShellProcedure(int nCode, IntPtr wParam, IntPtr lParam)
		{
			if (nCode == HSHELL_WINDOWCREATED)
			{
				IntPtr windowHandle = wParam;
				string windowTitle = GetWindowTitle(windowHandle);
				Console.WriteLine("新窗口被创建：" + windowTitle);
			}

			return CallNextHookEx(_hook, nCode, wParam, lParam);
		}

		/// <summary>
		/// Returns "Unknown" when the window has no text or the call fails.
		/// </summary>
		private string GetWindowTitle(IntPtr windowHandle)
		{
			StringBuilder title = new StringBuilder(256);
			if (GetWindowText(windowHandle, title, 256) > 0)
			{
				return title.ToString();
			}
			else
			{
				return "Unknown";
			}
		}

	}
}
