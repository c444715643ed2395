/*
 * Runs a two-phase scan each time the scanning view is navigated to, then hands the results to the
 * result view. The first phase scans for junk and the second for large files. Their progress
 * reports update the path text, the running byte count and the bar. The cancel command, leaving
 * the view or a new arrival cancels the shared token source. Checks after each await stop a
 * cancelled run without navigating.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using QuaveTro.DiskCleaner.Models;
using QuaveTro.DiskCleaner.Services;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace QuaveTro.DiskCleaner.ViewModels
{
    public class DiskCleanerScanningViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IJunkScanService _junkScanService;
        private readonly ILargeFileService _largeFileService;

        /// <summary>
        /// Belongs to the run in progress; each arrival replaces it, so an older run keeps its own
        /// cancelled token.
        /// </summary>
        private CancellationTokenSource _cts;

        private double _progressPercentage;
        public double ProgressPercentage
        {
            get => _progressPercentage;
            set => SetProperty(ref _progressPercentage, value);
        }

        private string _currentScanningPath;
        public string CurrentScanningPath
        {
            get => _currentScanningPath;
            set => SetProperty(ref _currentScanningPath, value);
        }

        private string _scannedSizeFormatted;
        public string ScannedSizeFormatted
        {
            get => _scannedSizeFormatted;
            set => SetProperty(ref _scannedSizeFormatted, value);
        }

        private bool _isScanning;
        public bool IsScanning
        {
            get => _isScanning;
            set => SetProperty(ref _isScanning, value);
        }

        public DelegateCommand CancelScanCommand { get; }

        public DiskCleanerScanningViewModel(
            IRegionManager regionManager,
            IJunkScanService junkScanService,
            ILargeFileService largeFileService)
        {
            _regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
            _junkScanService = junkScanService ?? throw new ArgumentNullException(nameof(junkScanService));
            _largeFileService = largeFileService ?? throw new ArgumentNullException(nameof(largeFileService));

            CancelScanCommand = new DelegateCommand(OnCancelScan);
        }

        private void OnCancelScan()
        {
            try
            {
                // Any exception thrown by Cancel is ignored, so the flag reset and the navigation
                // back to the guide view still happen.
                _cts?.Cancel();
            }
            catch { /* Ignore */ }

            IsScanning = false;
            _regionManager.RequestNavigate("ContentRegion", "DiskCleanerGuideView");
        }

        // ==================== INavigationAware 实现 ====================

        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Cancels a run left over from an earlier visit before the field is replaced, so only
            // the newest run keeps updating the bindings.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();

            ProgressPercentage = 0;
            CurrentScanningPath = "准备开始扫描...";
            ScannedSizeFormatted = "0 B";
            IsScanning = true;

            // Captured once so that the callbacks and checks below keep testing this run's token
            // even after a later arrival replaces the source.
            var token = _cts.Token;

            try
            {
                // 阶段 1：扫描 C 盘系统垃圾
                var junkProgress = new Progress<ScanProgressReport>(report =>
                {
                    if (token.IsCancellationRequested || report == null) return;

                    CurrentScanningPath = "[垃圾扫描] " + report.CurrentPath;
                    ScannedSizeFormatted = DriveService.FormatSize(report.AccumulatedBytes);

                    // 垃圾扫描阶段占 50% 进度
                    if (ProgressPercentage < 50)
                    {
                        // The bar moves by a fixed 0.3 per report, not by real progress, and stops
                        // adding once it reaches 50. For example, 166 reports give about 49.8, the
                        // 167th gives about 50.1, and no further steps follow.
                        ProgressPercentage += 0.3;
                    }
                });

                var junkCategories = await _junkScanService.ScanJunkAsync(junkProgress, token);

                // A service that returns normally after cancellation ends the run silently here,
                // leaving the UI state to whichever caller cancelled it.
                if (token.IsCancellationRequested) return;

                ProgressPercentage = 50;

                // 阶段 2：扫描用户文件夹大文件
                var largeProgress = new Progress<ScanProgressReport>(report =>
                {
                    if (token.IsCancellationRequested || report == null) return;

                    CurrentScanningPath = "[大文件扫描] " + report.CurrentPath;
                    ScannedSizeFormatted = DriveService.FormatSize(report.AccumulatedBytes);

                    // 大文件扫描阶段占 50% 进度
                    if (ProgressPercentage < 98)
                    {
                        // Continues from the 50 set above and caps at 98, so the bar holds short
                        // of full until the service returns.
                        ProgressPercentage += 0.3;
                    }
                });

                var largeCategories = await _largeFileService.ScanLargeFilesAsync(largeProgress, token);

                if (token.IsCancellationRequested) return;

                ProgressPercentage = 100;
                CurrentScanningPath = "扫描完成！正在整理结果...";

                // 统计最终扫描总量
                long totalJunkBytes = 0;
                foreach (var cat in junkCategories) totalJunkBytes += cat.TotalSizeBytes;

                long totalLargeBytes = 0;
                foreach (var cat in largeCategories) totalLargeBytes += cat.TotalSizeBytes;

                ScannedSizeFormatted = DriveService.FormatSize(totalJunkBytes + totalLargeBytes);

                // Short pause so the completion text is visible; because the token is passed, a
                // cancel during the pause throws into the catch below.
                await Task.Delay(200, token);

                if (token.IsCancellationRequested) return;

                IsScanning = false;

                // 跳转到结果展示页面，并将扫描到的清理明细数据传递过去
                var navParams = new NavigationParameters
                {
                    { "JunkCategories", junkCategories },
                    { "LargeFileCategories", largeCategories }
                };

                _regionManager.RequestNavigate("ContentRegion", "DiskCleanerResultView", navParams);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is expected, so only the flag is cleared and navigation is left to
                // whoever cancelled.
                IsScanning = false;
            }
            catch (Exception ex)
            {
                IsScanning = false;
                System.Windows.MessageBox.Show(
                    $"扫描过程发生错误: {ex.Message}",
                    "C盘瘦身",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Exclamation);

                _regionManager.RequestNavigate("ContentRegion", "DiskCleanerGuideView");
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            try
            {
                // Cancels the run whenever the region moves away, including after a finished scan
                // has navigated to the result view.
                _cts?.Cancel();
            }
            catch { /* Ignore */ }

            IsScanning = false;
        }
    }
}
