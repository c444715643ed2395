/*
 * A view model for the device-name screen that, on creation, shows a mask while
 * ReinstallActiveService.TryCheckActivationAsync reports the activation state, styles the mask for
 * that status, hides it after a short delay, and navigates to "CPanSouShenA" when the device is
 * already activated or reinstalled. CurrentUserName is validated on every change, and TipsasWarrn
 * carries the warning. Navigate validates again and stores the name in the shared
 * IsLive.equipmentName, which the binding screen sends as equipName. ManualRetryCommand reruns the
 * check up to three times.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Microsoft.Win32;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Media;
using QuaveTro.Infrastructure.Services;
using QuaveTro.Infrastructure.Models;

namespace QuaveTro.JiHuo2.ViewModels
{
    /// <summary>
    /// 导航到激活界面前的遮罩在线状态查询VM
    /// </summary>
    public class UserNameViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;

        public DelegateCommand<string> NavigateCommand { get; private set; }
        public DelegateCommand ManualRetryCommand { get; private set; }

        /// <summary>
        /// Counts manual rechecks; it is never reset, so the limit applies for the instance's
        /// lifetime.
        /// </summary>
        private int _manualRetryCount = 0;

        private bool _isMaskVisible = false;
        private string _maskTitle = "设备激活状态查询中...";
        private string _maskSubtitle = "请稍候，正在验证集控管理设备授权...";
        /// <summary>
        /// The same dark title brush that ShowMaskAndCheckAsync restores at the start of each
        /// check.
        /// </summary>
        private Brush _maskTitleBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1D2129"));

        /// <summary>
        /// 是否显示查询遮罩
        /// </summary>
        public bool IsMaskVisible
        {
            get => _isMaskVisible;
            set => SetProperty(ref _isMaskVisible, value);
        }

        /// <summary>
        /// 查询遮罩大标题
        /// </summary>
        public string MaskTitle
        {
            get => _maskTitle;
            set => SetProperty(ref _maskTitle, value);
        }

        /// <summary>
        /// 查询遮罩副标题说明
        /// </summary>
        public string MaskSubtitle
        {
            get => _maskSubtitle;
            set => SetProperty(ref _maskSubtitle, value);
        }

        /// <summary>
        /// 遮罩大标题的颜色高亮笔刷
        /// </summary>
        public Brush MaskTitleBrush
        {
            get => _maskTitleBrush;
            set => SetProperty(ref _maskTitleBrush, value);
        }
        private string _currentUserName = string.Empty;
        public string CurrentUserName
        {
            get 
            {
                return _currentUserName; 
            }
            set 
            { 
                // SetProperty returns true only when the value actually changed, so assigning the
                // same name again does not revalidate.
                if (SetProperty(ref _currentUserName, value))
                {
                    ValidateUserName(value);
                }
            }
        }
        private string _tipsasWarrn = string.Empty;
        /// <summary>
        /// 实时提示是否填写或填写为非法文字
        /// </summary>
        public string TipsasWarrn
        {
            get { return _tipsasWarrn; }
            set { SetProperty(ref _tipsasWarrn, value); }
        }
        
        public UserNameViewModel(IRegionManager regionManager)
        {
            _regionManager = regionManager;
            NavigateCommand = new DelegateCommand<string>(Navigate);
            ManualRetryCommand = new DelegateCommand(async () => await ExecuteManualRetryAsync());
            // Init is async void, so the constructor returns before the check completes; the mask
            // is already visible because it is set before the first await.
            Init();
        }
        /// <summary>
        /// 启动异步离线/在线验证检查遮罩
        /// </summary>
        private async void Init()
        {
            await ShowMaskAndCheckAsync();
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        private void ReleaseRes()
        {
            TipsasWarrn = string.Empty;
        }
        /// <summary>
        /// 执行查询状态遮罩显示逻辑及智能重装匹配
        /// </summary>
        private async Task ShowMaskAndCheckAsync()
        {
            // Title, subtitle and brush are reset on every run so that a retry does not keep the
            // previous run's error styling.
            IsMaskVisible = true;
            MaskTitle = "设备激活状态查询中...";
            MaskSubtitle = "请稍候，正在验证集控管理设备授权...";
            MaskTitleBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1D2129"));

            ReInstallStatus status = await ReinstallActiveService.TryCheckActivationAsync();

            await SetMaskStatusAsync(status);
        }
        /// <summary>
        /// 根据查询结果设置遮罩内容文案
        /// </summary>
        private async Task SetMaskStatusAsync(ReInstallStatus status)
        {
            // The mask stays up for 1000 ms on success, 1500 ms for pending, network or
            // service-down states, and 1200 ms when no record exists.
            int autoCloseDelayMs = 1200;
            switch (status)
            {
                case ReInstallStatus.AlreadyActivated:
                case ReInstallStatus.ReinstallSuccess:
                    MaskTitle = "设备授权就绪";
                    MaskSubtitle = "欢迎使用校园集控系统，即将进入管理主页...";
                    MaskTitleBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#10B981"));
                    autoCloseDelayMs = 1000;
                    // Navigation is requested before the delay, and the mask on this view model is
                    // hidden 1000 ms later.
                    _regionManager.RequestNavigate("ContentRegion", "CPanSouShenA");
                    break;
                case ReInstallStatus.ReinstallPending:
                    MaskTitle = "设备待审核";
                    MaskSubtitle = "设备绑定已提交，请联系管理员在后台审核解封";
                    MaskTitleBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F59E0B"));
                    autoCloseDelayMs = 1500;
                    break;
                case ReInstallStatus.NetworkError:
                    MaskTitle = "网络连接异常";
                    MaskSubtitle = "未连接到服务器，请检查网络设置或手动绑定";
                    MaskTitleBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EF4444"));
                    autoCloseDelayMs = 1500;
                    break;
                case ReInstallStatus.NoRecord:
                    MaskTitle = "欢迎使用集控管理系统";
                    MaskSubtitle = "当前设备尚未绑定，请输入机构代码进行首次绑定";
                    MaskTitleBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3B82F6"));
                    autoCloseDelayMs = 1200;
                    break;
                case ReInstallStatus.ServiceNotRunning:
                // Any status not listed above gets the service-not-running styling.
                default:
                    MaskTitle = "后台服务就绪中";
                    MaskSubtitle = "后台管理服务未启动，请先开启集控后台服务进程";
                    MaskTitleBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#64748B"));
                    autoCloseDelayMs = 1500;
                    break;
            }

            await Task.Delay(autoCloseDelayMs);
            IsMaskVisible = false;
        }
        /// <summary>
        /// 执行手动重装按钮逻辑点击
        /// </summary>
        private async Task ExecuteManualRetryAsync()
        {
            // The limit is checked before incrementing, so counts 0, 1 and 2 run a check and the
            // fourth press only shows the warning.
            if (_manualRetryCount >= 3)
            {
                TipsasWarrn = "已达到最大重试次数";
                return;
            }
            _manualRetryCount++;
            await ShowMaskAndCheckAsync();
        }
        /// <summary>
        /// 校验当前输入的名称
        /// </summary>
        /// <param name="val">被校验值(检验ing)</param>
        /// <returns>true(合法性检测通过)</returns>
        private bool ValidateUserName(string val)
        {
            if (string.IsNullOrWhiteSpace(val)) 
            {
                TipsasWarrn = "请输入设备名称";
                return false;
            }

            // Accepts one or more ASCII letters, digits, CJK ideographs, hyphens or underscores;
            // for example, "Room-1" passes and "Room 1" fails on the space.
            if (!Regex.IsMatch(val, @"^[a-zA-Z0-9\u4e00-\u9fa5\-_]+$")) 
            {
                TipsasWarrn = "设备名包含非法字符，仅支持中英文、数字、-及_";
                return false;
            }
            else
            {
                TipsasWarrn = string.Empty;
            }

            return true;
        }
        /// <summary>
        /// 导航绑定
        /// </summary>
        /// <param name="navigatePath"></param>
        private void Navigate(string navigatePath)
        {
            
            // Validated again here because the setter only validates on change, so an untouched
            // empty name gets its warning only now.
            if (!ValidateUserName(CurrentUserName))
                return;
            // The name is stored before the null check on navigatePath.
            IsLive.equipmentName = CurrentUserName;
            if (navigatePath != null)
                _regionManager.RequestNavigate("ContentRegion", navigatePath);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if(!string.IsNullOrWhiteSpace(IsLive.equipmentName))
            {
                // Assigned through the setter, so a name restored from IsLive is validated again.
                CurrentUserName=IsLive.equipmentName;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this instance, so the activation check in Init runs
            // only when the instance is first created.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Only the warning is cleared; the entered name stays.
            ReleaseRes();
        }
    }
}
