using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuaveTro.DiskCleaner.Models;
using QuaveTro.DiskCleaner.Services;
using Xunit;

namespace QuaveTro.Tests.DiskCleaner
{
    /// <summary>
    /// The junk scan over a tree made here: under Mono, LocalApplicationData and ApplicationData follow XDG_DATA_HOME
    /// and XDG_CONFIG_HOME, and "C:\$Recycle.Bin" is a relative name, so the bin is laid out in the working folder.
    /// The fixed C:\ paths do not exist here, and shell32 (the bin's size query and emptying) does not load.
    /// </summary>
    public class JunkScanTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "junk-" + Guid.NewGuid().ToString("N"));
        private readonly string _userBin = Path.Combine(@"C:\$Recycle.Bin", "S-1-5-21-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public JunkScanTests()
        {
            Write(Path.Combine(_root, "local", "CrashDumps", "app.dmp"), 1000);
            Write(Path.Combine(_root, "local", "CrashDumps", "sub", "old.dmp"), 500);
            Write(Path.Combine(_root, "local", "npm-cache", "index"), 300);
            Write(Path.Combine(_root, "roaming", "logs", "a.log"), 200);
            Write(Path.Combine(_root, "roaming", "SomeApp", "Cache", "c.bin"), 400);
            Write(Path.Combine(_root, "roaming", "SomeApp", "Settings", "keep.txt"), 50);
            Write(Path.Combine(_userBin, "$Rabc.txt"), 700);
            Write(Path.Combine(_userBin, "$Iabc.txt"), 10);
            Write(Path.Combine(_userBin, "$Rdir", "inner.txt"), 70);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "local"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "roaming"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _oldData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            Directory.Delete(_root, true);
            Directory.Delete(_userBin, true);
            try { Directory.Delete(@"C:\$Recycle.Bin"); } catch (IOException) { /* another run's bin is still there */ }
        }

        private static void Write(string path, int size)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[size]);
        }

        [Fact]
        public async Task Scan_FindsEachCategorysFiles_WithSizesAndProgress()
        {
            var reports = new List<(string Path, long Bytes, long Count)>();
            var categories = await new JunkScanService().ScanJunkAsync(
                new SyncProgress<ScanProgressReport>(r => reports.Add((r.CurrentPath, r.AccumulatedBytes, r.ScannedItemsCount))), CancellationToken.None);

            Assert.Equal(new[] { JunkType.RecycleBin, JunkType.SystemTempAndUpdates, JunkType.SystemLogsAndWer, JunkType.SystemBackup, JunkType.SoftwareCaches },
                categories.Select(c => c.Type).ToArray());
            long Total(JunkType t) => categories.Single(c => c.Type == t).TotalSizeBytes;
            Assert.Equal(new long[] { 1500, 200, 0, 700 }, new[] { Total(JunkType.SystemTempAndUpdates), Total(JunkType.SystemLogsAndWer), Total(JunkType.SystemBackup), Total(JunkType.SoftwareCaches) });
            Assert.Equal(new[] { "a.log" }, categories[2].Items.Select(i => i.FileName));

            // The bin is read inside the per-user folder, deleted folders included; $I files are left out.
            var binItems = categories[0].Items.Where(i => i.FilePath.Contains(_userBin)).Select(i => i.FileName).OrderBy(n => n);
            Assert.Equal(new[] { "inner.txt", "回收站删除项 ($Rabc.txt)" }, binItems);

            Assert.Equal("回收站", reports[0].Path);
            Assert.Contains(reports, r => r.Path == "常用软件与浏览器缓存");
            Assert.Contains(reports, r => r.Path == Path.Combine(_root, "local", "CrashDumps", "sub"));
            Assert.Equal(categories.Sum(c => c.TotalSizeBytes), reports.Last().Bytes);
            Assert.Equal(categories.Sum(c => c.Items.Count), reports.Last().Count);
        }

        [Fact]
        public async Task Scan_CancelledWhileRunning_Throws()
        {
            var cts = new CancellationTokenSource();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
                new JunkScanService().ScanJunkAsync(new SyncProgress<ScanProgressReport>(r => cts.Cancel()), cts.Token));
        }

        [Fact]
        public async Task Clean_DeletesSelectedFilesOfSelectedCategories()
        {
            var service = new JunkScanService();
            var categories = await service.ScanJunkAsync(null, CancellationToken.None);
            categories[1].Items.Single(i => i.FileName == "old.dmp").IsSelected = false;
            categories[2].IsSelected = false;

            long freed = await service.CleanJunkAsync(categories, CancellationToken.None);

            Assert.Equal(1000 + 300 + 400, freed);
            Assert.False(File.Exists(Path.Combine(_root, "local", "CrashDumps", "app.dmp")));
            Assert.False(File.Exists(Path.Combine(_root, "roaming", "SomeApp", "Cache", "c.bin")));
            Assert.True(File.Exists(Path.Combine(_root, "local", "CrashDumps", "sub", "old.dmp")));
            Assert.True(File.Exists(Path.Combine(_root, "roaming", "logs", "a.log")));
            Assert.True(File.Exists(Path.Combine(_userBin, "$Rabc.txt")));   // the bin is emptied only through the shell
        }
    }

    /// <summary>Reports at once on the reporting thread (Progress&lt;T&gt; would post them later).</summary>
    internal sealed class SyncProgress<T> : IProgress<T>
    {
        private readonly Action<T> _report;
        public SyncProgress(Action<T> report) => _report = report;
        public void Report(T value) => _report(value);
    }
}
