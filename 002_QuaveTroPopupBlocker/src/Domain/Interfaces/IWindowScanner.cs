using System.Collections.Generic;
using QuaveTro.PopupBlocker.Domain.Models;

namespace QuaveTro.PopupBlocker.Domain.Interfaces
{
    public interface IWindowScanner
    {
        /// <summary>The visible windows of other programs, with their process name and path.</summary>
        IEnumerable<WindowInfo> GetAllValidWindows();
    }
}
