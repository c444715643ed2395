/*
 * Registers the module's pages with Prism. UPanVirusKill, UPanVirusScaning and
 * UPanVirusDetectOutcome can be navigated to by their type names, and UPanDetect is a dialog
 * paired with UPanDetectViewModel. The initialization and navigation hooks do nothing.
 */
using QuaveTro.BingDuChaSha.ViewModels;
using QuaveTro.BingDuChaSha.Views;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace QuaveTro.BingDuChaSha;
public class BingDuChaShaModule : IModule, INavigationAware
{
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnInitialized(IContainerProvider containerProvider)
    {

    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {

    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {

    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterForNavigation<UPanVirusKill>();
        // Registered as a dialog rather than a page, so it opens through
        // IDialogService.ShowDialog("UPanDetect").
        containerRegistry.RegisterDialog<UPanDetect, UPanDetectViewModel>();
        containerRegistry.RegisterForNavigation<UPanVirusScaning>();
        containerRegistry.RegisterForNavigation<UPanVirusDetectOutcome>();
    }
}
