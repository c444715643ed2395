/*
 * Backs the start page of the disk cleaner. It shows the C drive's total, free and used space, and
 * its command moves the region to the scanning view. Drive figures are read when the view model is
 * built and again each time navigation arrives here. Any exception from the drive service is
 * replaced by a placeholder record whose sizes all show as unknown.
 */
using System;
using QuaveTro.DiskCleaner.Services;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using QuaveTro.DiskCleaner.Models;

namespace QuaveTro.DiskCleaner.ViewModels
{
    public class DiskCleanerGuideViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IDriveService _driveService;

        private DriveSpaceInfo _cDriveInfo;
        public DriveSpaceInfo CDriveInfo
        {
            get => _cDriveInfo;
            set => SetProperty(ref _cDriveInfo, value);
        }

        public DelegateCommand StartScanCommand { get; }

        public DiskCleanerGuideViewModel(IRegionManager regionManager, IDriveService driveService)
        {
            _regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
            _driveService = driveService ?? throw new ArgumentNullException(nameof(driveService));

            StartScanCommand = new DelegateCommand(OnStartScan);

            RefreshDriveInfo();
        }

        /// <summary>
        /// Catches every exception from the drive service, so neither construction nor navigation
        /// fails when the drive can't be read.
        /// </summary>
        private void RefreshDriveInfo()
        {
            try
            {
                CDriveInfo = _driveService.GetCDriveSpaceInfo();
            }
            catch
            {
                // 备用容错显示默认空闲状态信息
                CDriveInfo = new DriveSpaceInfo
                {
                    DriveName = @"C:\",
                    TotalSizeFormatted = "未知",
                    FreeSizeFormatted = "未知",
                    UsedSizeFormatted = "未知"
                };
            }
        }

        private void OnStartScan()
        {
            // Navigates by view name only; the scanning view model starts its own scan when it is
            // navigated to.
            _regionManager.RequestNavigate("ContentRegion", "DiskCleanerScanningView");
        }

        // ==================== INavigationAware 实现 ====================

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            RefreshDriveInfo();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
