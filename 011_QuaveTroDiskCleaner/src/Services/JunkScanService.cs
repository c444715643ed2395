/*
 * Finds removable files on the C: drive and in the user's profile, groups them into five
 * categories, and later deletes whichever categories and items are still selected. ScanJunkAsync
 * runs one scanner per category in a fixed order. Each scanner builds a JunkCategoryModel and
 * fills it through ScanPaths, ScanCachePaths or the Roaming helpers, which all end in
 * TraverseDirectoryWin32. One mutable ScanProgressReport is shared by every step and reported
 * again after each change, so its byte and item counters add up across all categories.
 * CleanJunkAsync takes the scanned models back and empties the Recycle Bin through the shell for
 * that category, while deleting other items path by path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using QuaveTro.DiskCleaner.Models;

namespace QuaveTro.DiskCleaner.Services
{
    public class JunkScanService : IJunkScanService
    {
        /// <summary>
        /// Both phases run on a thread-pool thread through Task.Run, so the caller's thread is not
        /// blocked by file enumeration.
        /// </summary>
        public async Task<List<JunkCategoryModel>> ScanJunkAsync(IProgress<ScanProgressReport> progressReport, CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                var categories = new List<JunkCategoryModel>();
                // This single instance is handed to every scanner and reported many times, so a
                // progress handler always receives the same object holding the running totals for
                // all categories so far.
                var accumulatedReport = new ScanProgressReport();

                // A cancellation between categories throws OperationCanceledException and no
                // partial list is returned; a cancellation inside a category only makes that
                // scanner stop early and return what it has found.
                cancellationToken.ThrowIfCancellationRequested();
                // Before each category is scanned, its title is shown as the current path, and the
                // report goes out even though no counter has changed yet.
                accumulatedReport.CurrentPath = "回收站";
                progressReport?.Report(accumulatedReport);
                categories.Add(ScanRecycleBin(progressReport, accumulatedReport, cancellationToken));

                cancellationToken.ThrowIfCancellationRequested();
                accumulatedReport.CurrentPath = "系统临时与更新缓存";
                progressReport?.Report(accumulatedReport);
                categories.Add(ScanSystemTempAndUpdates(progressReport, accumulatedReport, cancellationToken));

                cancellationToken.ThrowIfCancellationRequested();
                accumulatedReport.CurrentPath = "系统日志与错误报告";
                progressReport?.Report(accumulatedReport);
                categories.Add(ScanSystemLogsAndWer(progressReport, accumulatedReport, cancellationToken));

                cancellationToken.ThrowIfCancellationRequested();
                accumulatedReport.CurrentPath = "旧版系统与升级备份";
                progressReport?.Report(accumulatedReport);
                categories.Add(ScanSystemBackup(progressReport, accumulatedReport, cancellationToken));

                cancellationToken.ThrowIfCancellationRequested();
                accumulatedReport.CurrentPath = "常用软件与浏览器缓存";
                progressReport?.Report(accumulatedReport);
                categories.Add(ScanSoftwareCaches(progressReport, accumulatedReport, cancellationToken));

                // The result always holds five categories in this order, even when some have no
                // items.
                return categories;
            }, cancellationToken);
        }

        /// <summary>
        /// Returns the bytes it counts as freed. Cancellation stops the loops quietly and returns
        /// the partial total instead of throwing.
        /// </summary>
        public async Task<long> CleanJunkAsync(List<JunkCategoryModel> selectedCategories, CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                long totalFreed = 0;

                // A null or empty list is treated as nothing to clean, and the result is 0.
                if (selectedCategories == null || selectedCategories.Count == 0)
                {
                    return totalFreed;
                }

                foreach (var category in selectedCategories)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // Category selection gates all of its items: an unselected category is skipped
                    // even if some of its items are still selected.
                    if (!category.IsSelected)
                    {
                        continue;
                    }

                    // The Recycle Bin is emptied as a whole through the shell, whatever its item
                    // flags say. This also keeps the pseudo-path "RecycleBin" from the scan
                    // fallback from ever reaching File.Delete.
                    if (category.Type == JunkType.RecycleBin)
                    {
                        totalFreed += CleanRecycleBin();
                    }
                    else
                    {
                        foreach (var item in category.Items)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                break;
                            }

                            if (!item.IsSelected)
                            {
                                continue;
                            }

                            try
                            {
                                // An item is tested as a file first and then as a folder; a path
                                // that no longer exists is skipped and adds nothing to the total.
                                if (File.Exists(item.FilePath))
                                {
                                    File.Delete(item.FilePath);
                                    // The size is added only after the delete returns without
                                    // throwing. For example, with selected items of 100 and 50
                                    // bytes where the second is locked, the result is 100.
                                    totalFreed += item.FileSizeBytes;
                                }
                                else if (Directory.Exists(item.FilePath))
                                {
                                    // The recursive flag removes the folder together with
                                    // everything inside it.
                                    Directory.Delete(item.FilePath, true);
                                    totalFreed += item.FileSizeBytes;
                                }
                            }
                            catch (Exception)
                            {
                                // Ignore locked or inaccessible files
                            }
                        }
                    }
                }

                return totalFreed;
            }, cancellationToken);
        }

        /// <summary>
        /// Lists the Recycle Bin on C: file by file. When that yields nothing, it falls back to the
        /// shell's totals as one summary item. Any exception ends the scan and returns whatever was
        /// collected up to that point.
        /// </summary>
        private JunkCategoryModel ScanRecycleBin(IProgress<ScanProgressReport> progressReport, ScanProgressReport accumulatedReport, CancellationToken cancellationToken)
        {
            var category = new JunkCategoryModel
            {
                Type = JunkType.RecycleBin,
                Title = "回收站",
                Description = "存放已被删除但未彻底清理的文件",
                SafetyTooltip = "彻底清空回收站，清理后文件无法通过回收站还原",
                IsSelected = true
            };

            try
            {
                // Only drive C: is examined, both by enumeration and by the shell query.
                string drivePath = "C:\\";
                string recyclePath = "C:\\$Recycle.Bin";

                if (Directory.Exists(recyclePath))
                {
                    // Deleted items lie in per-user (SID) subfolders, so subfolders are walked too; a
                    // deleted folder ($R...) is listed file by file.
                    Action<string> enumerate = null;
                    // The delegate is declared as null first so the lambda can refer to itself; it
                    // is passed as the subfolder callback, so every subfolder found is enumerated
                    // in turn.
                    enumerate = (dir) => Win32FileScanner.EnumerateDirectory(dir, (fileInfo) =>
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        string fileName = fileInfo.FileName ?? string.Empty;

                        if (fileName.StartsWith("$I", StringComparison.OrdinalIgnoreCase))
                        {
                            return;
                        }

                        string displayName = fileName;
                        // Content entries get a readable label that keeps the raw $R name in
                        // brackets; other files keep their own name.
                        if (fileName.StartsWith("$R", StringComparison.OrdinalIgnoreCase))
                        {
                            displayName = $"回收站删除项 ({fileName})";
                        }

                        // Each file updates both the category's own total and the shared running
                        // total, so the two grow together within this category.
                        category.TotalSizeBytes += fileInfo.FileSizeBytes;
                        category.Items.Add(new JunkFileItem
                        {
                            FilePath = fileInfo.FilePath,
                            FileName = displayName,
                            FileSizeBytes = fileInfo.FileSizeBytes,
                            CategoryType = JunkType.RecycleBin,
                            IsSelected = true
                        });

                        accumulatedReport.AccumulatedBytes += fileInfo.FileSizeBytes;
                        accumulatedReport.ScannedItemsCount++;
                        progressReport?.Report(accumulatedReport);

                    }, enumerate);
                    enumerate(recyclePath);
                }

                // Enumeration can yield nothing, for example when the per-user folders cannot be
                // read, so the shell's own item count and size are used instead.
                if (category.Items.Count == 0)
                {
                    // cbSize must be set to the structure's size before the call.
                    var queryInfo = new Win32Native.SHQUERYRBINFO { cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(Win32Native.SHQUERYRBINFO)) };
                    Win32Native.SHQueryRecycleBin(drivePath, ref queryInfo);

                    // The result code is not checked here; the all-zero structure fails this test,
                    // so a failed query adds no item.
                    if (queryInfo.i64NumItems > 0 && queryInfo.i64Size > 0)
                    {
                        category.TotalSizeBytes = queryInfo.i64Size;
                        category.Items.Add(new JunkFileItem
                        {
                            FilePath = "RecycleBin",
                            FileName = $"回收站已用空间 ({queryInfo.i64NumItems} 个项目)",
                            FileSizeBytes = queryInfo.i64Size,
                            CategoryType = JunkType.RecycleBin,
                            IsSelected = true
                        });
                    }
                }
            }
            catch (Exception)
            {
            }

            return category;
        }

        /// <summary>
        /// Measures the bin before it is emptied, because afterwards the size would read 0. If the
        /// query fails or reports 0, the bin is still emptied but 0 is returned.
        /// </summary>
        private long CleanRecycleBin()
        {
            long freedSize = 0;
            try
            {
                var queryInfo = new Win32Native.SHQUERYRBINFO { cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(Win32Native.SHQUERYRBINFO)) };
                int hr = Win32Native.SHQueryRecycleBin("C:\\", ref queryInfo);
                if (hr == Win32Native.S_OK && queryInfo.i64Size > 0)
                {
                    freedSize = queryInfo.i64Size;
                }

                // These flags suppress the confirmation dialog, the progress window and the sound,
                // so emptying can run unattended on a background thread. The result of the call is
                // not examined.
                Win32Native.SHEmptyRecycleBin(IntPtr.Zero, "C:\\", Win32Native.SHERB_NOCONFIRMATION | Win32Native.SHERB_NOPROGRESSUI | Win32Native.SHERB_NOSOUND);
            }
            catch (Exception)
            {
            }
            return freedSize;
        }

        /// <summary>
        /// Covers Windows and user temp folders, update downloads, crash dumps and GPU shader
        /// caches. Folders that do not exist on this machine are skipped by ScanPaths.
        /// </summary>
        private JunkCategoryModel ScanSystemTempAndUpdates(IProgress<ScanProgressReport> progressReport, ScanProgressReport accumulatedReport, CancellationToken cancellationToken)
        {
            var category = new JunkCategoryModel
            {
                Type = JunkType.SystemTempAndUpdates,
                Title = "系统临时与更新缓存",
                Description = "Windows运行过程中产生的临时文件、应用崩溃Dump日志、显卡Shader与更新下载缓存",
                SafetyTooltip = "安全可清理，系统和应用程序在需要时会自动重新创建临时文件",
                IsSelected = true
            };

            string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            var paths = new List<string>
            {
                @"C:\Windows\Temp",
                Path.Combine(userProfile, @"AppData\Local\Temp"),
                @"C:\Windows\SoftwareDistribution\Download",
                Path.Combine(localAppData, "CrashDumps"),
                Path.Combine(localAppData, @"NVIDIA\DXCache"),
                Path.Combine(localAppData, @"NVIDIA\GLCache"),
                Path.Combine(localAppData, @"AMD\DxCache"),
                Path.Combine(localAppData, "D3DSCache"),
                Path.Combine(localAppData, @"Microsoft\Windows\DeliveryOptimization\Cache")
            };

            // Every file found inside these roots becomes a selected item of this category.
            ScanPaths(paths, category, JunkType.SystemTempAndUpdates, progressReport, accumulatedReport, cancellationToken);
            return category;
        }

        /// <summary>
        /// Scans the fixed system log folders first, and then any top-level logs or log folder
        /// under Roaming AppData, into the same category.
        /// </summary>
        private JunkCategoryModel ScanSystemLogsAndWer(IProgress<ScanProgressReport> progressReport, ScanProgressReport accumulatedReport, CancellationToken cancellationToken)
        {
            var category = new JunkCategoryModel
            {
                Type = JunkType.SystemLogsAndWer,
                Title = "系统日志与错误报告",
                Description = "Windows 系统日志、诊断文件、WER 错误报告及软件运行日志",
                SafetyTooltip = "安全可清理，仅包含历史调试与故障诊断日志，不影响系统功能",
                IsSelected = true
            };

            var paths = new List<string>
            {
                @"C:\ProgramData\Microsoft\Windows\WER",
                @"C:\Windows\Logs",
                @"C:\Windows\System32\LogFiles"
            };

            ScanPaths(paths, category, JunkType.SystemLogsAndWer, progressReport, accumulatedReport, cancellationToken);
            ScanRoamingLogPaths(category, progressReport, accumulatedReport, cancellationToken);

            return category;
        }

        /// <summary>
        /// Covers leftovers from Windows upgrades. These folders can be very large, so their file
        /// counts can dominate both the progress counters and the item list.
        /// </summary>
        private JunkCategoryModel ScanSystemBackup(IProgress<ScanProgressReport> progressReport, ScanProgressReport accumulatedReport, CancellationToken cancellationToken)
        {
            var category = new JunkCategoryModel
            {
                Type = JunkType.SystemBackup,
                Title = "旧版系统与升级备份",
                Description = "Windows 大版本升级或重装后留下的系统备份镜像与临时安装包",
                SafetyTooltip = "清理后将无法退回到升级前的旧版本 Windows 系统，但可释放极大空间",
                IsSelected = true
            };

            var paths = new List<string>
            {
                @"C:\Windows.old",
                @"C:\$Windows.~BT",
                @"C:\$Windows.~WS"
            };

            ScanPaths(paths, category, JunkType.SystemBackup, progressReport, accumulatedReport, cancellationToken);
            return category;
        }

        /// <summary>
        /// Browser caches, chat-client media folders and package-manager caches. Some paths are
        /// built both from the profile folder and from the Documents folder, so the same folder can
        /// appear twice in the list.
        /// </summary>
        private JunkCategoryModel ScanSoftwareCaches(IProgress<ScanProgressReport> progressReport, ScanProgressReport accumulatedReport, CancellationToken cancellationToken)
        {
            var category = new JunkCategoryModel
            {
                Type = JunkType.SoftwareCaches,
                Title = "常用软件与浏览器缓存",
                Description = "常用软件与主流浏览器运行过程中产生的临时网页与图片缓存",
                SafetyTooltip = "安全可清理，清理后再次打开网页或图片时会自动重新加载",
                IsSelected = true
            };

            string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            var cachePaths = new List<string>
            {
                Path.Combine(localAppData, @"Google\Chrome\User Data\Default\Cache"),
                Path.Combine(localAppData, @"Microsoft\Edge\User Data\Default\Cache"),
                Path.Combine(localAppData, @"Mozilla\Firefox\Profiles"),
                Path.Combine(userProfile, @"Documents\WeChat Files"),
                Path.Combine(userProfile, @"Documents\Tencent Files"),
                Path.Combine(documents, "WeChat Files"),
                Path.Combine(documents, "Tencent Files"),
                Path.Combine(userProfile, @".nuget\packages"),
                Path.Combine(localAppData, "npm-cache"),
                Path.Combine(localAppData, @"Yarn\Cache"),
                Path.Combine(localAppData, @"pip\Cache")
            };

            // ScanCachePaths is used here instead of ScanPaths because the chat-client roots need
            // subfolder filtering and the paths need deduplication.
            ScanCachePaths(cachePaths, category, progressReport, accumulatedReport, cancellationToken);
            ScanRoamingAppCaches(category, progressReport, accumulatedReport, cancellationToken);

            return category;
        }

        /// <summary>
        /// Walks each existing root in list order and stops at the first path that finds
        /// cancellation requested. Roots that are missing are ignored without error.
        /// </summary>
        private void ScanPaths(List<string> paths, JunkCategoryModel category, JunkType junkType, IProgress<ScanProgressReport> progressReport, ScanProgressReport accumulatedReport, CancellationToken cancellationToken)
        {
            foreach (string path in paths)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                if (Directory.Exists(path))
                {
                    TraverseDirectoryWin32(path, category, junkType, progressReport, accumulatedReport, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Like ScanPaths, but it skips duplicate roots and limits the two chat-client roots to
        /// their media and cache subfolders.
        /// </summary>
        private void ScanCachePaths(List<string> cachePaths, JunkCategoryModel category, IProgress<ScanProgressReport> progressReport, ScanProgressReport accumulatedReport, CancellationToken cancellationToken)
        {
            // Comparison ignores case, matching Windows path semantics. For example, if Documents
            // resolves to the profile's Documents folder, the second "WeChat Files" entry equals
            // the first and is skipped.
            var visitedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string path in cachePaths)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // Trailing backslashes are trimmed before comparing, so "X\" and "X" count as the
                // same root. A missing folder is not recorded, so a later duplicate of it is
                // tested again.
                if (!Directory.Exists(path) || !visitedPaths.Add(path.TrimEnd('\\')))
                {
                    continue;
                }

                // The match is on the last part of the path, so both the profile form and the
                // Documents form of this root are handled alike.
                if (path.EndsWith("WeChat Files", StringComparison.OrdinalIgnoreCase))
                {
                    ScanSubfoldersMatching(path, new[] { @"FileStorage\Image", @"FileStorage\Cache", @"FileStorage\Video", @"FileStorage\Temp" }, category, JunkType.SoftwareCaches, progressReport, accumulatedReport, cancellationToken);
                }
                else if (path.EndsWith("Tencent Files", StringComparison.OrdinalIgnoreCase))
                {
                    ScanSubfoldersMatching(path, new[] { "Image", "Video", "Audio", "AppWebCache" }, category, JunkType.SoftwareCaches, progressReport, accumulatedReport, cancellationToken);
                }
                else
                {
                    TraverseDirectoryWin32(path, category, JunkType.SoftwareCaches, progressReport, accumulatedReport, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Looks only one level below rootPath, for example the folders for each account. Under
        /// each it traverses just the listed relative targets, such as
        /// "&lt;account&gt;\FileStorage\Image", and skips every other file in the root.
        /// </summary>
        private void ScanSubfoldersMatching(string rootPath, string[] relativeTargets, JunkCategoryModel category, JunkType junkType, IProgress<ScanProgressReport> progressReport, ScanProgressReport accumulatedReport, CancellationToken cancellationToken)
        {
            // A null file callback means files directly in the root are not counted; only the
            // subfolders are visited.
            Win32FileScanner.EnumerateDirectory(rootPath, null, (subDir) =>
            {
                if (cancellationToken.IsCancellationRequested) return;

                foreach (string target in relativeTargets)
                {
                    string targetPath = Path.Combine(subDir, target);
                    if (Directory.Exists(targetPath))
                    {
                        TraverseDirectoryWin32(targetPath, category, junkType, progressReport, accumulatedReport, cancellationToken);
                    }
                }
            });
        }

        /// <summary>
        /// Depth-first walk that uses an explicit stack instead of recursion, so deep trees cannot
        /// overflow the call stack. Every file becomes a selected item of junkType.
        /// </summary>
        private void TraverseDirectoryWin32(string dirPath, JunkCategoryModel category, JunkType junkType, IProgress<ScanProgressReport> progressReport, ScanProgressReport accumulatedReport, CancellationToken cancellationToken)
        {
            var stack = new Stack<string>();
            stack.Push(dirPath);

            while (stack.Count > 0)
            {
                // This check runs before each folder is popped, so a cancellation leaves the rest
                // of the stack unvisited, and the items already added stay in the category.
                if (cancellationToken.IsCancellationRequested) return;

                string currentDir = stack.Pop();
                // Empty or null entries are skipped instead of being passed to the enumerator.
                if (string.IsNullOrEmpty(currentDir)) continue;

                // The folder is reported before its files are read, so the UI shows where the walk
                // is even inside folders without files.
                accumulatedReport.CurrentPath = currentDir;
                progressReport?.Report(accumulatedReport);

                Win32FileScanner.EnumerateDirectory(currentDir, (fileInfo) =>
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    // Files are counted as they are found, so the totals are correct even when the
                    // walk is cancelled partway.
                    category.TotalSizeBytes += fileInfo.FileSizeBytes;
                    category.Items.Add(new JunkFileItem
                    {
                        FilePath = fileInfo.FilePath,
                        FileName = fileInfo.FileName,
                        FileSizeBytes = fileInfo.FileSizeBytes,
                        CategoryType = junkType,
                        IsSelected = true
                    });

                    accumulatedReport.AccumulatedBytes += fileInfo.FileSizeBytes;
                    accumulatedReport.ScannedItemsCount++;
                    progressReport?.Report(accumulatedReport);

                }, (subDir) =>
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                    // Subfolders are pushed during enumeration and popped later, so the one found
                    // last is visited first.
                    stack.Push(subDir);
                });
            }
        }

        /// <summary>
        /// Only direct children of Roaming AppData named "logs" or "log" in any case are matched.
        /// For example, Roaming\Logs is traversed, but Roaming\SomeApp\logs is not.
        /// </summary>
        private void ScanRoamingLogPaths(JunkCategoryModel category, IProgress<ScanProgressReport> progressReport, ScanProgressReport accumulatedReport, CancellationToken cancellationToken)
        {
            string roamingAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (string.IsNullOrEmpty(roamingAppData) || !Directory.Exists(roamingAppData)) return;

            // The file callback is null, so loose files in Roaming itself are never listed.
            Win32FileScanner.EnumerateDirectory(roamingAppData, null, (subDir) =>
            {
                if (cancellationToken.IsCancellationRequested) return;
                string folderName = Path.GetFileName(subDir);
                if (string.Equals(folderName, "logs", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(folderName, "log", StringComparison.OrdinalIgnoreCase))
                {
                    TraverseDirectoryWin32(subDir, category, JunkType.SystemLogsAndWer, progressReport, accumulatedReport, cancellationToken);
                }
            });
        }

        /// <summary>
        /// Looks exactly two levels deep: Roaming\&lt;app&gt;\&lt;name&gt;, where the name is one
        /// of the cache folder names below. For example, Roaming\SomeApp\GPUCache is traversed, but
        /// Roaming\Cache and deeper nested caches are not.
        /// </summary>
        private void ScanRoamingAppCaches(JunkCategoryModel category, IProgress<ScanProgressReport> progressReport, ScanProgressReport accumulatedReport, CancellationToken cancellationToken)
        {
            string roamingAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (string.IsNullOrEmpty(roamingAppData) || !Directory.Exists(roamingAppData)) return;

            // The set ignores case, so "cache" and "CACHE" also match.
            var targetCacheFolderNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "Cache", "Caches", "GPUCache", "Code Cache"
            };

            Win32FileScanner.EnumerateDirectory(roamingAppData, null, (appDir) =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Each application folder is enumerated for its subfolders only; the cancellation
                // check at both levels stops the work early without throwing.
                Win32FileScanner.EnumerateDirectory(appDir, null, (cacheDir) =>
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    string folderName = Path.GetFileName(cacheDir);
                    if (targetCacheFolderNames.Contains(folderName))
                    {
                        TraverseDirectoryWin32(cacheDir, category, JunkType.SoftwareCaches, progressReport, accumulatedReport, cancellationToken);
                    }
                });
            });
        }
    }
}
