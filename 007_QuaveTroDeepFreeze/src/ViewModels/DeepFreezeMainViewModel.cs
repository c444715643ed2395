/*
 * Backs the deep freeze entry screen. Its start command asks for the admin password in a dialog,
 * then checks that the freeze driver is installed, and only then navigates the content region to
 * the disk manager.
 */
using QuaveTro.DeepFreeze.Services;
using QuaveTro.DeepFreeze.Views;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace QuaveTro.DeepFreeze.ViewModels
{
    public class DeepFreezeMainViewModel : BindableBase
    {
        private readonly IDialogService _dialogService;
        private readonly IRegionManager _regionManager;
        private readonly IDeepFreezeService _deepFreezeService;

        public DelegateCommand StartCommand { get; }

        public DeepFreezeMainViewModel(IDialogService dialogService, IRegionManager regionManager, IDeepFreezeService deepFreezeService)
        {
            _dialogService = dialogService;
            _regionManager = regionManager;
            _deepFreezeService = deepFreezeService;
            StartCommand = new DelegateCommand(OnStart);
        }

        private void OnStart()
        {
            _dialogService.ShowDialog("PasswordDialogView", null, result =>
            {
                // Cancel leaves the user on this screen. A false driver check (declined, failed,
                // or restarting after install) also leaves the view where it is.
                if (result.Result == ButtonResult.OK)
                {
                    // 密码验证通过，检查驱动是否安装
                    if (_deepFreezeService.EnsureDriverInstalled())
                    {
                        _regionManager.RequestNavigate("ContentRegion", nameof(DiskManagerView));
                    }
                }
            });
        }
    }
}
