using System;
using System.Drawing;

namespace QuaveTro.TanChuangLanJie.WorkControl
{
    /// <summary>
    /// 一个顶层窗口的快照（FindAll 的结果）：句柄、类名、标题、是否可见、屏幕位置与物理像素大小
    /// </summary>
    public class WindowInfo
    {
        public WindowInfo(IntPtr hWnd, string className, string title, bool isVisible, Rectangle bounds)
        {
            Hwnd = hWnd;
            ClassName = className;
            Title = title;
            IsVisible = isVisible;
            Bounds = bounds;
        }

        public IntPtr Hwnd { get; }
        public string ClassName { get; }
        public string Title { get; }
        public bool IsVisible { get; }
        public Rectangle Bounds { get; }
    }
}
