/*
 * Lists the disks supplied by the disk service and lets the user freeze or unfreeze the selected
 * ones. Each action ends with a confirmation and a service call that restarts the machine. The
 * list is reloaded off the UI thread on every navigation here, with IsLoading set while it loads.
 * Freeze and unfreeze narrow the selection to disks whose state would actually change before
 * calling the service, which checks again against the driver's own list.
 */
using QuaveTro.DeepFreeze.Models;
using QuaveTro.DeepFreeze.Services;
using QuaveTro.DeepFreeze.Views;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace QuaveTro.DeepFreeze.ViewModels
{
    public class DiskManagerViewModel : BindableBase, INavigationAware
    {
        private readonly IDiskService _diskService;
        private readonly IRegionManager _regionManager;
        private readonly IDeepFreezeService _deepFreezeService;

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public ObservableCollection<DiskItemModel> Disks { get; set; }

        public DelegateCommand FreezeCommand { get; }
        public DelegateCommand UnfreezeCommand { get; }
        public DelegateCommand GoBackCommand { get; }

        public DiskManagerViewModel(IDiskService diskService, IRegionManager regionManager, IDeepFreezeService deepFreezeService)
        {
            _diskService = diskService;
            _regionManager = regionManager;
            _deepFreezeService = deepFreezeService;

            Disks = new ObservableCollection<DiskItemModel>();

            FreezeCommand = new DelegateCommand(OnFreeze);
            UnfreezeCommand = new DelegateCommand(OnUnfreeze);
            GoBackCommand = new DelegateCommand(() =>
            {
                _regionManager.RequestNavigate("ContentRegion", nameof(DeepFreezeMainView));
            });
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            LoadDisksAsync();
        }

        /// <summary>
        /// Returning true reuses this instance on every navigation, and OnNavigatedTo reloads the
        /// list each time.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;
        public void OnNavigatedFrom(NavigationContext navigationContext) { }

        private async Task LoadDisksAsync()
        {
            IsLoading = true;
            Disks.Clear();
            try
            {
                // GetValidDisks runs on a pool thread. After the await, execution resumes on the
                // UI thread, where adding to the ObservableCollection is allowed.
                var validDisks = await Task.Run(() => _diskService.GetValidDisks());
                foreach (var disk in validDisks)
                {
                    Disks.Add(disk);
                }
            }
            finally
            {
                // Clears the loading flag even when the disk query throws.
                IsLoading = false;
            }
        }

        private void OnFreeze()
        {
            var selectedDisks = Disks.Where(d => d.IsSelected).ToList();
            if (!selectedDisks.Any())
            {
                MessageBox.Show("请先选择一个或多个磁盘。", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            var unprotectedDisks = selectedDisks.Where(d => !d.IsProtected).ToList();
            if (!unprotectedDisks.Any())
            {
                MessageBox.Show("所选磁盘已处于冻结状态，无需重复操作。", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Blocks freezing the last unprotected disks when there is more than one disk. If C
            // and D are both unprotected and both selected, 2 == 2 and every disk is selected, so
            // the request is refused. With D already frozen, selecting C alone is refused too. A
            // single-disk machine skips this check.
            if (Disks.Count > 1 && unprotectedDisks.Count == Disks.Count(d => !d.IsProtected) && Disks.All(d => d.IsSelected || d.IsProtected))
            {
                MessageBox.Show("您的设备有多个磁盘，请至少保留一个盘符不被冻结，以防止关键数据无法保存。", "操作限制", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var drivesStr = string.Join("、", unprotectedDisks.Select(d => d.DriveLetter));
            var result = MessageBox.Show($"确认冻结 {drivesStr} 盘吗？\n\n确认后设备将立即重启以使冻结生效！", "冻结与重启确认", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result == MessageBoxResult.Yes)
            {
                // Passes on only disks whose state would change, matching the letters shown in the
                // confirmation.
                var driveLetters = unprotectedDisks.Select(d => d.DriveLetter);
                _deepFreezeService.FreezeAndReboot(driveLetters);
            }
        }

        private void OnUnfreeze()
        {
            var selectedDisks = Disks.Where(d => d.IsSelected).ToList();
            if (!selectedDisks.Any())
            {
                MessageBox.Show("请先选择一个或多个磁盘。", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Unfreezing has no keep-one-disk rule, so any set of protected disks may be unfrozen.
            var protectedDisks = selectedDisks.Where(d => d.IsProtected).ToList();
            if (!protectedDisks.Any())
            {
                MessageBox.Show("所选磁盘已处于解冻状态，无需重复操作。", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            var drivesStr = string.Join("、", protectedDisks.Select(d => d.DriveLetter));
            var result = MessageBox.Show($"确认解冻 {drivesStr} 盘吗？\n\n确认后设备将立即重启，所选磁盘将不再受保护！", "解冻与重启确认", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result == MessageBoxResult.Yes)
            {
                var driveLetters = protectedDisks.Select(d => d.DriveLetter);
                _deepFreezeService.UnfreezeAndReboot(driveLetters);
            }
        }
    }
}
