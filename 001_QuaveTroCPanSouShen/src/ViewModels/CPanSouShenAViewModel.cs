using QuaveTro.Infrastructure.Services;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace QuaveTro.CPanSouShen.ViewModels
{
    /// <summary>The C-drive page: how full C is (read on each visit) and the button that starts the scan ("Scanning").</summary>
    public class CPanSouShenAViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private double _usedPercent;
        private string _cpanSize;

        public CPanSouShenAViewModel(IRegionManager regionManager)
        {
            _regionManager = regionManager;
            NavigateCommand = new DelegateCommand<string>(path => _regionManager.RequestNavigate("ContentRegion", path));
            ReadSize();
        }

        public DelegateCommand<string> NavigateCommand { get; }

        public double UsedPercent { get => _usedPercent; set => SetProperty(ref _usedPercent, value); }

        public string CpanSize { get => _cpanSize; set => SetProperty(ref _cpanSize, value); }

        private void ReadSize()
        {
            var disk = DiskMsgHelp.GetDiskInfo(@"C:\");
            double used = disk.TotalSizeGB - disk.AvailableFreeSpaceGB;
            UsedPercent = disk.TotalSizeGB > 0 ? used * 100 / disk.TotalSizeGB : 0;
            CpanSize = $"已用 {used:F2}G / 共 {disk.TotalSizeGB:F2}G";
        }

        public void OnNavigatedTo(NavigationContext navigationContext) => ReadSize();

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
