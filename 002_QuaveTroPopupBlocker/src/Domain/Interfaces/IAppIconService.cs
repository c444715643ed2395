using System.Threading.Tasks;
using System.Windows.Media;

namespace QuaveTro.PopupBlocker.Domain.Interfaces
{
    public interface IAppIconService
    {
        /// <summary>The program's icon (frozen), or null when none is found.</summary>
        Task<ImageSource?> GetProcessIconAsync(string processName, string? processPath);
    }
}
