using System;
using System.Drawing;

namespace QuaveTro.PopupBlocker.Domain.Models
{
    /// <summary>
    /// A window as 008's WindowFind.FindAll lists it (handle, class, title, visibility, bounds), with the
    /// process that owns it. ProcessPath is "Unknown" when the path cannot be read; IsChildWindow is true
    /// for a window that has an owner (a program's pop-up over its main window).
    /// </summary>
    public class WindowInfo : TanChuangLanJie.WorkControl.WindowInfo
    {
        public WindowInfo(IntPtr hWnd, string className, string title, bool isVisible, Rectangle bounds)
            : base(hWnd, className, title, isVisible, bounds) { }

        public string ProcessName { get; set; }
        public string ProcessPath { get; set; }
        public bool IsChildWindow { get; set; }
    }
}
