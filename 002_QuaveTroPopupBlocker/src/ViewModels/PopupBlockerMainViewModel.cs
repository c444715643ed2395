/*
 * Backs the blocker's entry view, whose command navigates the content region to the dashboard
 * view.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace QuaveTro.PopupBlocker.ViewModels;

public class PopupBlockerMainViewModel : BindableBase
{
    private readonly IRegionManager _regionManager;

    public DelegateCommand EnterCenterCommand { get; }

    public PopupBlockerMainViewModel(IRegionManager regionManager)
    {
        _regionManager = regionManager;
        EnterCenterCommand = new DelegateCommand(OnEnterCenter);
    }

    private void OnEnterCenter()
    {
        // Navigates by view name, so the target must be registered for navigation under
        // "PopupBlockerCenterView".
        _regionManager.RequestNavigate("ContentRegion", "PopupBlockerCenterView");
    }
}
