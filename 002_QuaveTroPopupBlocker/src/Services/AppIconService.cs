/*
 * Looks up a display icon for a process by name and caches it at two levels. The first level is an
 * in-memory dictionary. The second is a PNG named after the process in an IconCache folder under
 * the given data directory. On a miss in both, the icon is pulled from the executable at the given
 * path and written to that PNG. Disk and extraction work runs on a thread-pool thread, and every
 * returned image is frozen so other threads can use it. Failures are logged and yield null, which
 * is not cached, so a later call tries again.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WelriVan.Infrastructure.Logging;
using QuaveTro.PopupBlocker.Core;
using QuaveTro.PopupBlocker.Domain.Interfaces;

namespace QuaveTro.PopupBlocker.Services;

public class AppIconService : IAppIconService
{
    private const string LogPrefix = "[弹窗拦截-图标服务] ";
    private readonly string _iconCacheDirectory;
    /// <summary>
    /// Keyed only by process name and case-insensitive, so "App.exe" and "app.exe" from different
    /// folders share one cached icon.
    /// </summary>
    private readonly ConcurrentDictionary<string, ImageSource> _memoryCache = new(StringComparer.OrdinalIgnoreCase);

    public AppIconService(string baseDataDir)
    {
        _iconCacheDirectory = Path.Combine(baseDataDir, "IconCache");
        if (!Directory.Exists(_iconCacheDirectory)) Directory.CreateDirectory(_iconCacheDirectory);
    }

    public async Task<ImageSource?> GetProcessIconAsync(string processName, string? processPath)
    {
        // A memory hit returns at once, with no thread hop and no disk access.
        if (_memoryCache.TryGetValue(processName, out var cachedIcon)) return cachedIcon;

        var iconSource = await Task.Run(() =>
        {
            string localPngPath = Path.Combine(_iconCacheDirectory, $"{processName}.png");
            // An existing PNG wins over the executable path, so the executable is never read again
            // for this name once its PNG exists.
            if (File.Exists(localPngPath)) return LoadImageSourceFromFile(localPngPath);
            else if (!string.IsNullOrWhiteSpace(processPath) && File.Exists(processPath)) return ExtractAndCacheIcon(processPath, localPngPath);
            return null;
        });

        // TryAdd keeps the first icon stored when two calls for the same name race; the losing
        // call still returns its own image.
        if (iconSource != null) _memoryCache.TryAdd(processName, iconSource);
        return iconSource;
    }

    private ImageSource? ExtractAndCacheIcon(string exePath, string savePath)
    {
        try
        {
            using var systemIcon = System.Drawing.Icon.ExtractAssociatedIcon(exePath);
            if (systemIcon == null) return null;
            using var bitmap = systemIcon.ToBitmap();
            // The PNG is saved before conversion, so if saving throws, the catch returns null even
            // though an icon was extracted.
            bitmap.Save(savePath, ImageFormat.Png);
            return ConvertBitmapToImageSource(bitmap);
        }
        catch (Exception ex) { AppLog.Error("从 exe 提取图标失败: " + exePath, ex, LogPrefix); return null; }
    }

    private ImageSource? ConvertBitmapToImageSource(System.Drawing.Bitmap bitmap)
    {
        // GetHbitmap creates a native bitmap handle; the finally block passes it to
        // NativeMethods.DeleteObject even when conversion throws.
        var hBitmap = bitmap.GetHbitmap();
        try
        {
            var bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            // The image is built on a pool thread and assigned on the UI thread, and Freeze is
            // what allows that cross-thread use.
            bitmapSource.Freeze(); return bitmapSource;
        }
        finally { NativeMethods.DeleteObject(hBitmap); }
    }

    private ImageSource? LoadImageSourceFromFile(string filePath)
    {
        try
        {
            using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            var bitmapImage = new BitmapImage();
            // With CacheOption OnLoad, EndInit reads the whole stream, so the using block can
            // close the file without breaking the image.
            bitmapImage.BeginInit(); bitmapImage.CacheOption = BitmapCacheOption.OnLoad; bitmapImage.StreamSource = stream; bitmapImage.EndInit(); bitmapImage.Freeze();
            return bitmapImage;
        }
        catch (Exception ex) { AppLog.Error("读取缓存 PNG 失败: " + filePath, ex, LogPrefix); return null; }
    }
}
