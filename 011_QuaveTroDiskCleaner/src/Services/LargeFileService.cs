using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuaveTro.DiskCleaner.Models;

namespace QuaveTro.DiskCleaner.Services
{
    /// <summary>
    /// Finds files of 100 MB or more in the user folders on C:, one category per folder (not selected, its files
    /// selected), and moves the selected ones to "&lt;root&gt;MoveFiles\&lt;category title&gt;".
    /// </summary>
    public class LargeFileService : ILargeFileService
    {
        private const long LargeFileMinBytes = 100L * 1024 * 1024;

        /// <summary>
        /// Like the junk scan, cancellation throws between folders, and every report passes the same instance.
        /// Folders without large files are left out.
        /// </summary>
        public async Task<List<LargeFileCategoryModel>> ScanLargeFilesAsync(IProgress<ScanProgressReport> progressReport, CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                var categories = new List<LargeFileCategoryModel>();
                var report = new ScanProgressReport();

                foreach (var (title, path) in UserFolders())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (!Directory.Exists(path)) continue;

                    var category = new LargeFileCategoryModel { Title = title, Description = $"{path} 中 100 MB 以上的文件" };
                    var dirs = new Stack<string>();
                    dirs.Push(path);
                    while (dirs.Count > 0 && !cancellationToken.IsCancellationRequested)
                    {
                        report.CurrentPath = dirs.Pop();
                        progressReport?.Report(report);
                        Win32FileScanner.EnumerateDirectory(report.CurrentPath, (file) =>
                        {
                            report.ScannedItemsCount++;
                            if (file.FileSizeBytes < LargeFileMinBytes) return;

                            category.TotalSizeBytes += file.FileSizeBytes;
                            category.Items.Add(new JunkFileItem { FilePath = file.FilePath, FileName = file.FileName, FileSizeBytes = file.FileSizeBytes, IsSelected = true });
                            report.AccumulatedBytes += file.FileSizeBytes;
                            progressReport?.Report(report);
                        }, dirs.Push);
                    }

                    if (category.Items.Count > 0) categories.Add(category);
                }

                cancellationToken.ThrowIfCancellationRequested();
                return categories;
            }, cancellationToken);
        }

        /// <summary>
        /// Moves the selected files of the selected categories; a name already taken in the target gets " (n)". A file
        /// that cannot be moved stays and is not counted; a cancel stops before the next file.
        /// </summary>
        public async Task<(int movedCount, long movedBytes)> MigrateFilesAsync(List<LargeFileCategoryModel> selectedCategories, string targetRoot, IProgress<string> progress, CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                int movedCount = 0;
                long movedBytes = 0;

                foreach (var category in selectedCategories.Where(c => c.IsSelected))
                {
                    string targetDir = Path.Combine(targetRoot, "MoveFiles", category.Title);
                    foreach (var item in category.Items.Where(i => i.IsSelected))
                    {
                        if (cancellationToken.IsCancellationRequested) return (movedCount, movedBytes);

                        progress?.Report($"正在搬迁 {item.FileName} ...");
                        try
                        {
                            Directory.CreateDirectory(targetDir);
                            string target = Path.Combine(targetDir, item.FileName);
                            for (int n = 1; File.Exists(target); n++)
                            {
                                target = Path.Combine(targetDir, $"{Path.GetFileNameWithoutExtension(item.FileName)} ({n}){Path.GetExtension(item.FileName)}");
                            }

                            File.Move(item.FilePath, target);
                            movedCount++;
                            movedBytes += item.FileSizeBytes;
                        }
                        catch (Exception)
                        {
                            // Locked, vanished or not permitted: the file stays where it is.
                        }
                    }
                }

                return (movedCount, movedBytes);
            });
        }

        /// <summary>Desktop, Documents, Downloads, Videos, Pictures and Music, where they lie on C:.</summary>
        protected virtual IEnumerable<(string Title, string Path)> UserFolders()
        {
            string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return new[]
            {
                ("桌面", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)),
                ("文档", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)),
                ("下载", Path.Combine(userProfile, "Downloads")),
                ("视频", Environment.GetFolderPath(Environment.SpecialFolder.MyVideos)),
                ("图片", Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)),
                ("音乐", Environment.GetFolderPath(Environment.SpecialFolder.MyMusic))
            }.Where(f => f.Item2.StartsWith(@"C:\", StringComparison.OrdinalIgnoreCase));
        }
    }
}
