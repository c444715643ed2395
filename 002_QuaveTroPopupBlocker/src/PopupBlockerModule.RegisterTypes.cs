using Prism.Ioc;
using QuaveTro.PopupBlocker.Core;
using QuaveTro.PopupBlocker.Domain.Interfaces;
using QuaveTro.PopupBlocker.Services;
using QuaveTro.PopupBlocker.ViewModels;
using QuaveTro.PopupBlocker.Views;
using WelriVan.Infrastructure.Commons;

namespace QuaveTro.PopupBlocker
{
    public partial class PopupBlockerModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // One engine for the module: the pages' ReloadPolicies reach the instance OnInitialized started.
            containerRegistry.RegisterSingleton<IPolicyRepository, PolicyRepository>();
            containerRegistry.RegisterSingleton<IWindowScanner, WindowScanner>();
            containerRegistry.RegisterSingleton<IInterceptEngine, InterceptEngine>();
            containerRegistry.RegisterSingleton<ISmartCaptureService, SmartCaptureService>();
            containerRegistry.RegisterSingleton<PopupBlockerReportManager>();
            // Icons are cached in C:\MG\PCJK\Data\IconCache.
            containerRegistry.RegisterInstance<IAppIconService>(new AppIconService(Constant.PcjkDataDir));

            // Navigation targets and the dialog go by class name ("PopupBlockerCenterView", "ManualInterceptDialogView").
            containerRegistry.RegisterForNavigation<PopupBlockerMainView>();
            containerRegistry.RegisterForNavigation<PopupBlockerCenterView>();
            containerRegistry.RegisterDialog<ManualInterceptDialogView, ManualInterceptDialogViewModel>();
        }
    }
}
