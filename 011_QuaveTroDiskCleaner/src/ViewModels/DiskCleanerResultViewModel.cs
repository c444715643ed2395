/*
 * Backs the results page shown after a disk scan. OnNavigatedTo receives junk and large-file
 * category lists as navigation parameters and reads C drive space and the other fixed drives. It
 * exposes selected-size totals that are computed on each read, so every selection change must end
 * in NotifySelectionChanged; each category's OnSelectionChangedAction is wired to it for this.
 * Commands open a shared detail dialog, delete the ticked junk, move the ticked large files to the
 * chosen drive, or navigate elsewhere. IsOperating is set for the length of a clean or migrate and
 * disables both of those commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using QuaveTro.DiskCleaner.Models;
using QuaveTro.DiskCleaner.Services;

namespace QuaveTro.DiskCleaner.ViewModels
{
    /// <summary>
    /// IsNavigationTarget returns true, so Prism reuses an existing instance of this view model
    /// when navigating to its view, and OnNavigatedTo runs again with the new scan results.
    /// </summary>
    public class DiskCleanerResultViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IDialogService _dialogService;
        private readonly IJunkScanService _junkScanService;
        private readonly ILargeFileService _largeFileService;
        private readonly IDriveService _driveService;

        /// <summary>
        /// Read again in OnNavigatedTo and after each successful clean or migration, so the
        /// displayed free space follows the disk changes.
        /// </summary>
        private DriveSpaceInfo _cDriveInfo;
        private ObservableCollection<JunkCategoryModel> _junkCategories;
        private ObservableCollection<LargeFileCategoryModel> _largeFileCategories;
        /// <summary>
        /// Holds display strings of the form "root (free space)" rather than bare roots;
        /// OnMigrateFiles keeps only the part before the first space.
        /// </summary>
        private List<string> _availableTargetDrives;
        private string _selectedTargetDrive;
        private int _selectedTabIndex;
        /// <summary>
        /// Read by the CanExecute of CleanJunkCommand and MigrateFilesCommand, so those buttons are
        /// disabled while an operation runs.
        /// </summary>
        private bool _isOperating;
        private string _statusMessage;

        public DriveSpaceInfo CDriveInfo
        {
            get { return _cDriveInfo; }
            set { SetProperty(ref _cDriveInfo, value); }
        }

        public ObservableCollection<JunkCategoryModel> JunkCategories
        {
            get { return _junkCategories; }
            set { SetProperty(ref _junkCategories, value); }
        }

        public ObservableCollection<LargeFileCategoryModel> LargeFileCategories
        {
            get { return _largeFileCategories; }
            set { SetProperty(ref _largeFileCategories, value); }
        }

        public List<string> AvailableTargetDrives
        {
            get { return _availableTargetDrives; }
            set { SetProperty(ref _availableTargetDrives, value); }
        }

        public string SelectedTargetDrive
        {
            get { return _selectedTargetDrive; }
            set { SetProperty(ref _selectedTargetDrive, value); }
        }

        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set { SetProperty(ref _selectedTabIndex, value); }
        }

        public bool IsOperating
        {
            get { return _isOperating; }
            set { SetProperty(ref _isOperating, value); }
        }

        public string StatusMessage
        {
            get { return _statusMessage; }
            set { SetProperty(ref _statusMessage, value); }
        }

        /// <summary>
        /// Summed from the ticked categories on each read. For example, ticked categories of 100
        /// and 50 bytes plus an unticked 200 give 150, and a null collection gives 0. The setter
        /// ignores assignments, so bindings only see new values through NotifySelectionChanged.
        /// </summary>
        public long SelectedJunkBytes
        {
            get
            {
                return JunkCategories?.Where(c => c.IsSelected).Sum(c => c.TotalSizeBytes) ?? 0;
            }
            set { }
        }

        public string SelectedJunkSizeFormatted
        {
            get { return DriveService.FormatSize(SelectedJunkBytes); }
            set { }
        }

        public long SelectedLargeFileBytes
        {
            get
            {
                return LargeFileCategories?.Where(c => c.IsSelected).Sum(c => c.TotalSizeBytes) ?? 0;
            }
            set { }
        }

        public string SelectedLargeFileSizeFormatted
        {
            get { return DriveService.FormatSize(SelectedLargeFileBytes); }
            set { }
        }

        /// <summary>
        /// Ticked junk plus ticked large files; for example, 150 junk bytes and 1000 large-file
        /// bytes give 1150.
        /// </summary>
        public long TotalCleanableBytes
        {
            get { return SelectedJunkBytes + SelectedLargeFileBytes; }
            set { }
        }

        public string TotalCleanableSizeFormatted
        {
            get { return DriveService.FormatSize(TotalCleanableBytes); }
            set { }
        }

        public DelegateCommand RescanCommand { get; }
        public DelegateCommand BackHomeCommand { get; }
        public DelegateCommand<JunkCategoryModel> OpenJunkDetailDialogCommand { get; }
        public DelegateCommand<LargeFileCategoryModel> OpenLargeFileDetailDialogCommand { get; }
        public DelegateCommand CleanJunkCommand { get; }
        public DelegateCommand MigrateFilesCommand { get; }
        public DelegateCommand ToggleSelectAllJunkCommand { get; }
        public DelegateCommand ToggleSelectAllLargeFilesCommand { get; }

        public DiskCleanerResultViewModel(
            IRegionManager regionManager,
            IDialogService dialogService,
            IJunkScanService junkScanService,
            ILargeFileService largeFileService,
            IDriveService driveService)
        {
            _regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _junkScanService = junkScanService ?? throw new ArgumentNullException(nameof(junkScanService));
            _largeFileService = largeFileService ?? throw new ArgumentNullException(nameof(largeFileService));
            _driveService = driveService ?? throw new ArgumentNullException(nameof(driveService));

            JunkCategories = new ObservableCollection<JunkCategoryModel>();
            LargeFileCategories = new ObservableCollection<LargeFileCategoryModel>();
            AvailableTargetDrives = new List<string>();

            RescanCommand = new DelegateCommand(OnRescan);
            BackHomeCommand = new DelegateCommand(OnBackHome);
            OpenJunkDetailDialogCommand = new DelegateCommand<JunkCategoryModel>(OnOpenJunkDetailDialog);
            OpenLargeFileDetailDialogCommand = new DelegateCommand<LargeFileCategoryModel>(OnOpenLargeFileDetailDialog);
            // ObservesProperty raises CanExecuteChanged whenever IsOperating changes, so the
            // button is re-enabled when the finally block clears the flag.
            CleanJunkCommand = new DelegateCommand(OnCleanJunk, () => !IsOperating).ObservesProperty(() => IsOperating);
            MigrateFilesCommand = new DelegateCommand(OnMigrateFiles, () => !IsOperating).ObservesProperty(() => IsOperating);
            ToggleSelectAllJunkCommand = new DelegateCommand(OnToggleSelectAllJunk);
            ToggleSelectAllLargeFilesCommand = new DelegateCommand(OnToggleSelectAllLargeFiles);
        }

        /// <summary>
        /// The six derived properties have no backing fields, so their bindings refresh only when
        /// this raises. It runs from the category callbacks, after each dialog closes, after each
        /// toggle, after each operation and at the end of navigation.
        /// </summary>
        public void NotifySelectionChanged()
        {
            RaisePropertyChanged(nameof(SelectedJunkBytes));
            RaisePropertyChanged(nameof(SelectedJunkSizeFormatted));
            RaisePropertyChanged(nameof(SelectedLargeFileBytes));
            RaisePropertyChanged(nameof(SelectedLargeFileSizeFormatted));
            RaisePropertyChanged(nameof(TotalCleanableBytes));
            RaisePropertyChanged(nameof(TotalCleanableSizeFormatted));
        }

        /// <summary>
        /// Lists ready fixed drives whose name does not start with C, each labelled with its free
        /// space, then preselects a recommended drive. Any exception replaces the whole list with a
        /// single default D entry.
        /// </summary>
        private void RefreshTargetDrives()
        {
            try
            {
                var drives = DriveInfo.GetDrives()
                    .Where(d => d.IsReady && d.DriveType == DriveType.Fixed && !d.Name.StartsWith("C", StringComparison.OrdinalIgnoreCase))
                    .Select(d => $"{d.Name} (可用 {DriveService.FormatSize(d.AvailableFreeSpace)})")
                    .ToList();

                // With no qualifying drive, a placeholder D entry is added so the selector is not
                // empty; its free space is not measured.
                if (drives.Count == 0)
                {
                    drives.Add("D:\\ (可用 -- GB)");
                }

                AvailableTargetDrives = drives;
                string recDrive = _driveService.GetRecommendedTargetDrive();
                // Matches by prefix, so a recommended "E:\" picks the entry beginning "E:\ ". When
                // nothing matches, the first entry is chosen instead.
                SelectedTargetDrive = AvailableTargetDrives.FirstOrDefault(d => d.StartsWith(recDrive, StringComparison.OrdinalIgnoreCase)) ?? AvailableTargetDrives.FirstOrDefault();
            }
            catch
            {
                AvailableTargetDrives = new List<string> { "D:\\ (默认)" };
                SelectedTargetDrive = "D:\\ (默认)";
            }
        }

        /// <summary>
        /// Returns to the scanning view, which produces fresh results.
        /// </summary>
        private void OnRescan()
        {
            _regionManager.RequestNavigate("ContentRegion", "DiskCleanerScanningView");
        }

        private void OnBackHome()
        {
            _regionManager.RequestNavigate("ContentRegion", "DiskCleanerGuideView");
        }

        /// <summary>
        /// Passes the category object itself, so the dialog edits its items directly. The callback
        /// runs however the dialog closed, then recomputes the total and the category's selection
        /// flag.
        /// </summary>
        private void OnOpenJunkDetailDialog(JunkCategoryModel category)
        {
            if (category == null) return;
            var parameters = new DialogParameters
            {
                { "Category", category },
                { "IsMigrationMode", false }
            };

            _dialogService.ShowDialog("FileDetailDialog", parameters, result =>
            {
                category.RecalculateTotalSize();
                // The category stays ticked only while it still has bytes and at least one ticked
                // item; for example, unticking every item in the dialog unticks the category.
                category.IsSelected = category.TotalSizeBytes > 0 && category.Items != null && category.Items.Any(i => i.IsSelected);
                NotifySelectionChanged();
            });
        }

        /// <summary>
        /// The dialog takes a JunkCategoryModel, so the large-file items are copied into new
        /// JunkFileItem objects. The dialog works on these copies, and the callback copies the
        /// changes back by matching FilePath.
        /// </summary>
        private void OnOpenLargeFileDetailDialog(LargeFileCategoryModel category)
        {
            if (category == null) return;

            // Reuse JunkCategoryModel for detail dialog display
            var tempJunkCategory = new JunkCategoryModel
            {
                Title = category.Title,
                Description = category.Description,
                Items = category.Items.Select(i => new JunkFileItem
                {
                    FilePath = i.FilePath,
                    FileName = i.FileName,
                    FileSizeBytes = i.FileSizeBytes,
                    IsSelected = i.IsSelected
                }).ToList()
            };

            var parameters = new DialogParameters
            {
                { "Category", tempJunkCategory },
                { "IsMigrationMode", true },
                { "TargetDrive", SelectedTargetDrive }
            };

            _dialogService.ShowDialog("FileDetailDialog", parameters, result =>
            {
                // Sync back the deletions or selections
                category.Items.RemoveAll(i => !tempJunkCategory.Items.Any(t => t.FilePath == i.FilePath));

                // Sync selected flags back
                for (int i = 0; i < category.Items.Count; i++)
                {
                    // Takes the first copy with the same path, then carries its IsSelected back to
                    // the original item.
                    var matchedTemp = tempJunkCategory.Items.FirstOrDefault(t => t.FilePath == category.Items[i].FilePath);
                    if (matchedTemp != null)
                    {
                        category.Items[i].IsSelected = matchedTemp.IsSelected;
                    }
                }

                category.RecalculateTotalSize();
                // The category's tick follows the same rule as in the junk dialog: nonzero bytes
                // and at least one ticked item.
                category.IsSelected = category.TotalSizeBytes > 0 && category.Items.Any(i => i.IsSelected);
                NotifySelectionChanged();
            });
        }

        /// <summary>
        /// async void suits a command handler. The try/catch keeps failures from the awaited
        /// service inside this method and reports them to the user, and finally always clears
        /// IsOperating.
        /// </summary>
        private async void OnCleanJunk()
        {
            // A ticked category with zero bytes is skipped here, so ticking only empty categories
            // leads to the prompt below.
            var selectedCategories = JunkCategories.Where(c => c.IsSelected && c.TotalSizeBytes > 0).ToList();
            if (!selectedCategories.Any())
            {
                MessageBox.Show("请至少勾选一项要清理的垃圾分类。", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The figure shown sums every ticked category; zero-size ones add nothing, so it
            // equals the total of selectedCategories.
            var confirmResult = MessageBox.Show($"确定要清理勾选的垃圾文件吗？预计可释放 {SelectedJunkSizeFormatted}。", "确认清理", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (confirmResult != MessageBoxResult.Yes) return;

            IsOperating = true;
            StatusMessage = "正在安全清理系统垃圾...";

            try
            {
                long cleanedBytes = await _junkScanService.CleanJunkAsync(selectedCategories, CancellationToken.None);
                StatusMessage = $"清理成功！共释放了 {DriveService.FormatSize(cleanedBytes)} 空间。";
                MessageBox.Show($"清理成功！已释放 {DriveService.FormatSize(cleanedBytes)} C盘空间。", "清理结果", MessageBoxButton.OK, MessageBoxImage.Information);

                // Update scanned list items
                foreach (var cat in JunkCategories)
                {
                    if (cat.Items != null && cat.Items.Count > 0)
                    {
                        // Ticked recycle-bin categories are emptied outright rather than checked
                        // against the disk.
                        if (cat.Type == JunkType.RecycleBin)
                        {
                            // Recycle bin items list is cleared after cleaning
                            if (cat.IsSelected)
                            {
                                cat.Items.Clear();
                                cat.TotalSizeBytes = 0;
                                cat.IsSelected = false;
                            }
                        }
                        else
                        {
                            // Remove entries that no longer exist on disk
                            cat.Items.RemoveAll(i => !File.Exists(i.FilePath) && !Directory.Exists(i.FilePath));
                            // After dropping entries that exist neither as a file nor as a
                            // directory, the total counts only ticked items. For example,
                            // remaining ticked 30 and unticked 70 give 30, and a total of 0
                            // unticks the category.
                            cat.TotalSizeBytes = cat.Items.Where(i => i.IsSelected).Sum(i => i.FileSizeBytes);
                            if (cat.TotalSizeBytes == 0) cat.IsSelected = false;
                        }
                    }
                }

                // Read again so the header reflects the space just freed.
                CDriveInfo = _driveService.GetCDriveSpaceInfo();
                NotifySelectionChanged();
            }
            catch (Exception ex)
            {
                StatusMessage = $"清理中断: {ex.Message}";
                MessageBox.Show($"清理过程中发生错误: {ex.Message}", "清理错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsOperating = false;
            }
        }

        private async void OnMigrateFiles()
        {
            var selectedCategories = LargeFileCategories.Where(c => c.IsSelected && c.TotalSizeBytes > 0).ToList();
            if (!selectedCategories.Any())
            {
                MessageBox.Show("请至少勾选一个需要搬迁的大文件分类。", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (string.IsNullOrEmpty(SelectedTargetDrive))
            {
                MessageBox.Show("请选择搬迁的目标磁盘驱动器。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Keeps the display string up to the first space; for example, an entry beginning "E:\
            // " yields "E:\".
            string cleanDriveLetter = SelectedTargetDrive.Split(' ')[0];
            var confirmResult = MessageBox.Show($"确定将选中的大文件搬迁至 {cleanDriveLetter} 吗？预计搬迁 {SelectedLargeFileSizeFormatted}。", "确认搬迁", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (confirmResult != MessageBoxResult.Yes) return;

            IsOperating = true;
            StatusMessage = $"正在将文件安全搬迁至 {cleanDriveLetter}...";

            try
            {
                // Progress<T> captures the UI synchronization context when it is created here, so
                // status reports from the service are posted back to the UI thread before they set
                // StatusMessage.
                var progress = new Progress<string>(p => StatusMessage = p);
                (int movedCount, long movedBytes) = await _largeFileService.MigrateFilesAsync(selectedCategories, cleanDriveLetter, progress, CancellationToken.None);

                StatusMessage = $"搬迁完成！成功搬迁 {movedCount} 个文件，释放 {DriveService.FormatSize(movedBytes)} 空间。";
                // The folder is named as the drive root followed by MoveFiles, for example
                // E:\MoveFiles.
                MessageBox.Show($"文件搬迁完成！成功搬迁 {movedCount} 个大文件至 {cleanDriveLetter}MoveFiles 目录，释放 {DriveService.FormatSize(movedBytes)} C盘空间。", "搬迁成功", MessageBoxButton.OK, MessageBoxImage.Information);

                // Update scanned list items
                foreach (var cat in LargeFileCategories)
                {
                    if (cat.Items != null && cat.Items.Count > 0)
                    {
                        // Only file existence is checked, so entries no longer at their old path
                        // are dropped before the total is recomputed.
                        cat.Items.RemoveAll(i => !File.Exists(i.FilePath));
                        cat.RecalculateTotalSize();
                        if (cat.TotalSizeBytes == 0) cat.IsSelected = false;
                    }
                }

                CDriveInfo = _driveService.GetCDriveSpaceInfo();
                NotifySelectionChanged();
            }
            catch (Exception ex)
            {
                StatusMessage = $"搬迁发生错误: {ex.Message}";
                MessageBox.Show($"大文件搬迁失败: {ex.Message}", "搬迁错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsOperating = false;
            }
        }

        /// <summary>
        /// Ticks every category if any is unticked, otherwise unticks all. For example, three
        /// categories with one unticked become all ticked, and all ticked become all unticked. With
        /// an empty collection the loop does nothing.
        /// </summary>
        private void OnToggleSelectAllJunk()
        {
            bool isAnyUnselected = JunkCategories.Any(c => !c.IsSelected);
            foreach (var cat in JunkCategories)
            {
                cat.IsSelected = isAnyUnselected;
            }
            NotifySelectionChanged();
        }

        /// <summary>
        /// Same toggle rule as for junk, applied to the large-file categories.
        /// </summary>
        private void OnToggleSelectAllLargeFiles()
        {
            bool isAnyUnselected = LargeFileCategories.Any(c => !c.IsSelected);
            foreach (var cat in LargeFileCategories)
            {
                cat.IsSelected = isAnyUnselected;
            }
            NotifySelectionChanged();
        }

        /// <summary>
        /// Drive information and target drives are read first. Each scanned category gets its
        /// callback wired before it is wrapped in a new collection, so later changes in a category
        /// refresh the totals. If a parameter is missing or null, the current collection is kept.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            CDriveInfo = _driveService.GetCDriveSpaceInfo();
            RefreshTargetDrives();

            if (navigationContext.Parameters.TryGetValue("JunkCategories", out List<JunkCategoryModel> scannedJunk))
            {
                if (scannedJunk != null)
                {
                    foreach (var jCat in scannedJunk)
                    {
                        jCat.OnSelectionChangedAction = () => NotifySelectionChanged();
                    }
                    JunkCategories = new ObservableCollection<JunkCategoryModel>(scannedJunk);
                }
            }

            if (navigationContext.Parameters.TryGetValue("LargeFileCategories", out List<LargeFileCategoryModel> scannedLarge))
            {
                if (scannedLarge != null)
                {
                    foreach (var lCat in scannedLarge)
                    {
                        lCat.OnSelectionChangedAction = () => NotifySelectionChanged();
                    }
                    LargeFileCategories = new ObservableCollection<LargeFileCategoryModel>(scannedLarge);
                }
            }

            StatusMessage = "扫描已完成，请选择需要清理或搬迁的项目。";
            NotifySelectionChanged();
        }

        /// <summary>
        /// Returning true makes Prism reuse this instance rather than create a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        /// <summary>
        /// Nothing is released on leaving, so the category callbacks stay attached to this
        /// instance.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
