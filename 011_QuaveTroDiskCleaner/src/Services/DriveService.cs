using System;
using System.Globalization;
using System.IO;
using System.Linq;
using QuaveTro.DiskCleaner.Models;

namespace QuaveTro.DiskCleaner.Services
{
    public class DriveService : IDriveService
    {
        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

        /// <summary>Bytes as text in the largest unit that keeps the number at 1 or more, e.g. 1536 gives "1.5 KB".</summary>
        public static string FormatSize(long bytes)
        {
            double size = bytes;
            int unit = 0;
            while (size >= 1024 && unit < Units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return size.ToString("0.##", CultureInfo.InvariantCulture) + " " + Units[unit];
        }

        /// <summary>Throws when C: is missing or not ready (the guide page then shows "未知").</summary>
        public DriveSpaceInfo GetCDriveSpaceInfo() => GetSpaceInfo(new DriveInfo("C"));

        /// <summary>The ready fixed drive other than C: with the most free space, e.g. "D:\"; "D:\" when there is none.</summary>
        public string GetRecommendedTargetDrive() => DriveInfo.GetDrives()
            .Where(d => d.IsReady && d.DriveType == DriveType.Fixed && !d.Name.StartsWith("C", StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(d => d.AvailableFreeSpace)
            .FirstOrDefault()?.Name ?? @"D:\";

        private static DriveSpaceInfo GetSpaceInfo(DriveInfo drive) => new DriveSpaceInfo
        {
            DriveName = drive.Name,
            TotalSizeFormatted = FormatSize(drive.TotalSize),
            FreeSizeFormatted = FormatSize(drive.TotalFreeSpace),
            UsedSizeFormatted = FormatSize(drive.TotalSize - drive.TotalFreeSpace),
            UsedPercent = drive.TotalSize > 0 ? 100.0 * (drive.TotalSize - drive.TotalFreeSpace) / drive.TotalSize : 0
        };
    }
}
