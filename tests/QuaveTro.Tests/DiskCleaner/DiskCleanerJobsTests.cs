using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Prism.Services.Dialogs;
using QuaveTro.DiskCleaner.Models;
using QuaveTro.DiskCleaner.Services;
using QuaveTro.DiskCleaner.ViewModels;
using QuaveTro.DiskCleaner.ViewModels.Dialogs;
using QuaveTro.Tests.Modules;
using Xunit;

namespace QuaveTro.Tests.DiskCleaner
{
    public class DiskCleanerJobsTests
    {
        private const long MB = 1024 * 1024;

        private sealed class FolderLargeFileService : LargeFileService
        {
            private readonly (string, string)[] _folders;
            public FolderLargeFileService(params (string, string)[] folders) => _folders = folders;
            protected override IEnumerable<(string Title, string Path)> UserFolders() => _folders;
        }

        /// <summary>Opens the real dialog view model, lets the test act as the user, then closes it with its button.</summary>
        private sealed class FakeDialogService : IDialogService
        {
            public Action<FileDetailDialogViewModel> User { get; set; }

            public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
            {
                Assert.Equal("FileDetailDialog", name);
                var dialog = new FileDetailDialogViewModel();
                dialog.RequestClose += callback;
                dialog.OnDialogOpened(parameters);
                User(dialog);
                dialog.CloseCommand.Execute();
            }
        }

        private sealed class ThrowingDriveService : IDriveService
        {
            public DriveSpaceInfo GetCDriveSpaceInfo() => throw new IOException("no C:");
            public string GetRecommendedTargetDrive() => null;
        }

        private static void Sparse(string path, long size)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = File.Create(path)) file.SetLength(size);
        }

        [Fact]
        public async Task LargeFiles_ScannedPerFolder_AndMovedToMoveFiles()
        {
            string root = Path.Combine(Path.GetTempPath(), "large-" + Guid.NewGuid().ToString("N"));
            try
            {
                Sparse(Path.Combine(root, "Desktop", "big.iso"), 150 * MB);
                Sparse(Path.Combine(root, "Desktop", "sub", "movie.mp4"), 120 * MB);
                Sparse(Path.Combine(root, "Desktop", "small.txt"), 10);
                Sparse(Path.Combine(root, "Music", "song.mp3"), 5 * MB);
                Sparse(Path.Combine(root, "D", "MoveFiles", "桌面", "big.iso"), 1);
                var service = new FolderLargeFileService(("桌面", Path.Combine(root, "Desktop")), ("音乐", Path.Combine(root, "Music")));

                var paths = new List<string>();
                var categories = await service.ScanLargeFilesAsync(new SyncProgress<ScanProgressReport>(r => paths.Add(r.CurrentPath)), CancellationToken.None);

                var desktop = Assert.Single(categories);
                Assert.Equal("桌面", desktop.Title);
                Assert.False(desktop.IsSelected);
                Assert.Equal(270 * MB, desktop.TotalSizeBytes);
                Assert.Equal(new[] { "big.iso", "movie.mp4" }, desktop.Items.Select(i => i.FileName).OrderBy(n => n));
                Assert.Contains(Path.Combine(root, "Desktop", "sub"), paths);
                Assert.Contains(Path.Combine(root, "Music"), paths);

                desktop.IsSelected = true;
                var messages = new List<string>();
                var (movedCount, movedBytes) = await service.MigrateFilesAsync(categories, Path.Combine(root, "D") + "/", new SyncProgress<string>(messages.Add), CancellationToken.None);

                Assert.Equal((2, 270 * MB), (movedCount, movedBytes));
                Assert.Equal(2, messages.Count);
                Assert.Equal(150 * MB, new FileInfo(Path.Combine(root, "D", "MoveFiles", "桌面", "big (1).iso")).Length);
                Assert.True(File.Exists(Path.Combine(root, "D", "MoveFiles", "桌面", "movie.mp4")));
                Assert.False(File.Exists(Path.Combine(root, "Desktop", "big.iso")));
                Assert.True(File.Exists(Path.Combine(root, "Desktop", "small.txt")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void DriveSpaceText_SizesAsText_AndGuideFallsBackToUnknown()
        {
            Assert.Equal(new[] { "0 B", "512 B", "1.5 KB", "100 MB", "1.23 GB" },
                new[] { 0, 512, 1536, 100 * MB, 1320702444L }.Select(DriveService.FormatSize));

            // C: is missing here, so the C: text is checked on "/" through the same private helper.
            var drive = new DriveInfo("/");
            var info = (DriveSpaceInfo)typeof(DriveService).GetMethod("GetSpaceInfo", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { drive });
            Assert.Equal("/", info.DriveName);
            Assert.Equal(DriveService.FormatSize(drive.TotalSize), info.TotalSizeFormatted);
            Assert.InRange(info.UsedPercent, 0, 100);
            Assert.Contains(new DriveService().GetRecommendedTargetDrive(), DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Fixed).Select(d => d.Name));

            var regions = new FakeRegionManager();
            var guide = new DiskCleanerGuideViewModel(regions, new ThrowingDriveService());
            Assert.Equal(new[] { @"C:\", "未知" }, new[] { guide.CDriveInfo.DriveName, guide.CDriveInfo.FreeSizeFormatted });
            guide.StartScanCommand.Execute();
            Assert.Equal(new[] { "DiskCleanerScanningView" }, regions.Navigated);
        }

        private static T Category<T>(T category, params long[] sizes) where T : JunkCategoryModel
        {
            category.Title = typeof(T).Name;
            category.Items = sizes.Select((s, i) => new JunkFileItem { FilePath = "/f" + i, FileName = "f" + i, FileSizeBytes = s, IsSelected = true }).ToList();
            category.RecalculateTotalSize();
            category.IsSelected = true;
            return category;
        }

        [Fact]
        public void ResultPage_ReTotalsAfterTheDetailDialog()
        {
            var dialogs = new FakeDialogService();
            var junk = Category(new JunkCategoryModel(), 100, 50);
            var large = Category(new LargeFileCategoryModel(), 300, 200);
            var vm = new DiskCleanerResultViewModel(new FakeRegionManager(), dialogs, new JunkScanService(), new LargeFileService(), new DriveService())
            {
                JunkCategories = new ObservableCollection<JunkCategoryModel> { junk },
                LargeFileCategories = new ObservableCollection<LargeFileCategoryModel> { large },
                SelectedTargetDrive = @"E:\ (可用 40 GB)"
            };
            var changed = new List<string>();
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            Assert.Equal(650, vm.TotalCleanableBytes);

            dialogs.User = d => { Assert.False(d.IsMigrationMode); d.Category.Items[1].IsSelected = false; };
            vm.OpenJunkDetailDialogCommand.Execute(junk);
            Assert.Equal(100, vm.SelectedJunkBytes);
            Assert.Contains(nameof(vm.TotalCleanableSizeFormatted), changed);

            // The large-file dialog works on a copy; its checks are copied back by path.
            dialogs.User = d => { Assert.Equal(new object[] { true, @"E:\ (可用 40 GB)" }, new object[] { d.IsMigrationMode, d.TargetDrive }); d.Category.Items[0].IsSelected = false; };
            vm.OpenLargeFileDetailDialogCommand.Execute(large);
            Assert.Equal(new[] { false, true }, large.Items.Select(i => i.IsSelected));
            Assert.Equal(300, vm.TotalCleanableBytes);

            dialogs.User = d => d.Category.Items.ForEach(i => i.IsSelected = false);
            vm.OpenJunkDetailDialogCommand.Execute(junk);
            Assert.False(junk.IsSelected);
            Assert.Equal("200 B", vm.TotalCleanableSizeFormatted);
        }
    }
}
