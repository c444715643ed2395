/*
 * View model for the outcome page. It holds no state, and its existing instance is reused for
 * every navigation.
 */
using Prism.Regions;

namespace QuaveTro.BingDuChaSha.ViewModels;
public class UPanVirusDetectOutcomeViewModel : Prism.Mvvm.BindableBase, INavigationAware
{
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {

    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {

    }
}
