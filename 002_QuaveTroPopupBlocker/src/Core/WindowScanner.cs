using System;
using System.Collections.Generic;
using System.Diagnostics;
using QuaveTro.PopupBlocker.Domain.Interfaces;
using QuaveTro.PopupBlocker.Domain.Models;
using QuaveTro.TanChuangLanJie.WorkControl;
using WindowInfo = QuaveTro.PopupBlocker.Domain.Models.WindowInfo;

namespace QuaveTro.PopupBlocker.Core
{
    /// <summary>
    /// Lists the visible top-level windows (008's WindowFind.FindAll: unowned ones and the pop-ups that
    /// programs own) of every process but this one, with the process name and path. Processes are looked
    /// up once and kept while they have windows, as the engine scans twice a second.
    /// </summary>
    public class WindowScanner : IWindowScanner
    {
        private readonly object _lock = new object();
        private Dictionary<uint, (string Name, string Path)> _processes = new Dictionary<uint, (string, string)>();

        public IEnumerable<WindowInfo> GetAllValidWindows()
        {
            uint self = (uint)Process.GetCurrentProcess().Id;
            var result = new List<WindowInfo>();
            lock (_lock)
            {
                var seen = new Dictionary<uint, (string Name, string Path)>();
                foreach (var w in WindowFind.FindAll())
                {
                    NativeMethods.GetWindowThreadProcessId(w.Hwnd, out uint pid);
                    if (pid == 0 || pid == self) continue;
                    if (!seen.TryGetValue(pid, out var process)) seen[pid] = process = _processes.TryGetValue(pid, out var known) ? known : Describe(pid);
                    result.Add(new WindowInfo(w.Hwnd, w.ClassName, w.Title, w.IsVisible, w.Bounds)
                    {
                        ProcessName = process.Name,
                        ProcessPath = process.Path,
                        IsChildWindow = NativeMethods.GetWindow(w.Hwnd, NativeMethods.GW_OWNER) != IntPtr.Zero
                    });
                }
                _processes = seen;
            }
            return result;
        }

        /// <summary>The path of a protected or other-bitness process cannot be read: it is "Unknown" then.</summary>
        private static (string Name, string Path) Describe(uint pid)
        {
            try
            {
                using (var process = Process.GetProcessById((int)pid))
                {
                    string path;
                    try { path = process.MainModule.FileName; } catch { path = "Unknown"; }
                    return (process.ProcessName, path);
                }
            }
            catch { return ("Unknown", "Unknown"); }
        }
    }
}
