using System;
using System.Runtime.InteropServices;
using System.Text;

namespace QuaveTro.TanChuangLanJie.WorkControl
{
	/// <summary>
	/// Watches for new top-level windows from construction until Dispose and writes their titles to
	/// the console. It uses an out-of-context WinEvent hook, which works from managed code without a
	/// native hook DLL (a global WH_SHELL hook needs one); the creating thread must pump messages,
	/// as a UI thread does.
	/// </summary>
	public class WindowMonitor : IDisposable
	{
		private delegate void WinEventProc(IntPtr hWinEventHook, uint eventType, IntPtr hWnd, int idObject, int idChild, uint eventThread, uint eventTime);

		[DllImport("user32.dll")]
		private static extern IntPtr SetWinEventHook(uint eventMin, uint eventMax, IntPtr hmodWinEventProc, WinEventProc lpfnWinEventProc, uint idProcess, uint idThread, uint dwFlags);

		[DllImport("user32.dll")]
		private static extern bool UnhookWinEvent(IntPtr hWinEventHook);

		[DllImport("user32.dll")]
		private static extern IntPtr GetParent(IntPtr hWnd);

		[DllImport("user32.dll")]
		private static extern int GetWindowText(
			IntPtr hWnd,
			StringBuilder text, int count);

		private const uint EVENT_OBJECT_SHOW = 0x8002; // 窗口显示
		private const uint WINEVENT_OUTOFCONTEXT = 0, WINEVENT_SKIPOWNPROCESS = 2;
		private const int OBJID_WINDOW = 0;

		private IntPtr _hook;
		// Kept in a field so the delegate handed to user32 lives as long as the hook.
		private readonly WinEventProc _proc;

		public WindowMonitor()
		{
			_proc = ShellProcedure;
			_hook = SetWinEventHook(EVENT_OBJECT_SHOW, EVENT_OBJECT_SHOW, IntPtr.Zero, _proc, 0, 0, WINEVENT_OUTOFCONTEXT | WINEVENT_SKIPOWNPROCESS);
		}

		public void Dispose()
		{
			if (_hook != IntPtr.Zero) UnhookWinEvent(_hook);
			_hook = IntPtr.Zero;
		}

		/// <summary>
		/// A shown window counts as new when the event is about a whole window (OBJID_WINDOW) that
		/// has no parent or owner, like the top-level windows the shell reports.
		/// </summary>
		private void ShellProcedure(IntPtr hWinEventHook, uint eventType, IntPtr hWnd, int idObject, int idChild, uint eventThread, uint eventTime)
		{
			if (idObject != OBJID_WINDOW || idChild != 0 || GetParent(hWnd) != IntPtr.Zero) return;
			Console.WriteLine("新窗口被创建：" + GetWindowTitle(hWnd));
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
